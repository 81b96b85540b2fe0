/*
 * Upload of a file into a field of a form record, with the company, user and name.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class FormFileImportModel : UploadFileModel, INameHolder
    {
        public int FormId { get; set; }
        public int FieldOrder { get; set; }
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
    }
}

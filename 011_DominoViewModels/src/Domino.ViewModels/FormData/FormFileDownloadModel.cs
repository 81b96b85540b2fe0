/*
 * Identifies a file to download from a form field, with the company and its type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FormFileDownloadModel
    {
        public int FormId { get; set; }
        public int CompanyId { get; set; }
        public int FieldOrder { get; set; }
        public string FileName { get; set; }
        public int Id { get; set; }
        public CompanyType CompanyType { get; set; }
    }
}

/*
 * Identifies a file to delete from a form field: form, field order, file name, record id and
 * company.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class FormFileDeleteModel : INameHolder
    {
        public int FormId { get; set; }
        public int FieldOrder { get; set; }
        public string FileName { get; set; }
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Form list filter by company and its type, a root-company flag and whether archived forms are
 * shown.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class FormFilterModel : FilterModel
    {
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public bool IsRootCompany { get; set; }
        public bool ShowArchived { get; set; }
    }
}

/*
 * Minimal company record: id, non-nullable parent id and company type.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class ConsolidatedCompanyInfo
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        public CompanyType CompanyType { get; set; }
    }
}

/*
 * Filter criteria for listing accesses, narrowed by an optional access type and a company id.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AccessFilterModel : FilterModel
    {
        public AccessType? AccessType { get; set; }
        public int CompanyId { get; set; }
    }
}

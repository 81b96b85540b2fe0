/*
 * Adds an optional user state and the active company with its type to the general filter.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class UserFilterModel: FilterModel
    {
        public StateType? StateType { get; set; }
        public int ActiveCompanyId { get; set; }
        public CompanyType ActiveCompanyType { get; set; }
    }
}

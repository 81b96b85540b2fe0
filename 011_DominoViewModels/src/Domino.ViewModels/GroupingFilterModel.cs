/*
 * Filter that adds a group property and its sort direction.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class GroupingFilterModel : FilterModel
    {
        public string GroupProperty { get; set; }

        public SortDirection GroupDirection { get; set; }
    }
}

/*
 * A search request with paging, one sort property and direction, and a filter type string.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FilterModel : SearchingModel
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string SortProperty { get; set; }
        public SortDirection SortDirection { get; set; }
        public string FilterType { get; set; }
    }
}

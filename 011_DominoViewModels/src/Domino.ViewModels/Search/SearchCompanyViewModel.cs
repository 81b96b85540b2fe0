/*
 * Search request with a search key, a controller name and a company id.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class SearchCompanyViewModel
    {
        public string SearchKey { get; set; }
        public ControllerName ControllerName { get; set; }
        public int CompanyId { get; set; }
    }
}

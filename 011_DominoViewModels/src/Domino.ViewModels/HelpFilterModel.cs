/*
 * Filter extending FilterModel with a product id and an optional menu and tab.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class HelpFilterModel : FilterModel
    {
        public int ProductId { get; set; }
        public Menu? Menu { get; set; }
        public ControllerName? Tab { get; set; }
    }
}

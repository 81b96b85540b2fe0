/*
 * Filter that pairs a controller name with a period number.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class GeneralTreeListFilter
    {
        public ControllerName ControllerName { get; set; }
        public int Period { get; set; }
    }
}

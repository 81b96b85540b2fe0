/*
 * Carries expression text to validate, with condition and formula flags and the originating
 * controller.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ExpressionValidatingModel
    {
        public string Data { get; set; }
        public bool IsCondition { get; set; }
        public bool IsFormula { get; set; }
        public ControllerName ControllerName { get; set; }
    }
}

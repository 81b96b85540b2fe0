/*
 * Formula text with its financial period and controller name.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FormulaViewModel
    {
        public string Formula { get; set; }
        public int FinancialPeriod { get; set; }
        public ControllerName ControllerName { get; set; }
    }
}

/*
 * Simplest IRuleExcelMode implementation, carrying only the RuleExcelType.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class RuleExcelModel : IRuleExcelMode
    {
        public RuleExcelType Type { get; set; }
    }
}

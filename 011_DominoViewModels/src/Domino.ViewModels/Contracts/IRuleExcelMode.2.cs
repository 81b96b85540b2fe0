using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface IRuleExcelMode
    {
        RuleExcelType Type { get; set; }
    }
}

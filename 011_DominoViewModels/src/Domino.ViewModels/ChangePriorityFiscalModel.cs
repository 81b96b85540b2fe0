/*
 * Fiscal priority change with an int id and an amount type.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;

    public class ChangePriorityFiscalModel : ChangePriorityInPeriodModel<int>
    {
        public AmountType AmountType { get; set; }
    }
}

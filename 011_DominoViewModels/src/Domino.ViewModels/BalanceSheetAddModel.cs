/*
 * Input for adding a balance sheet together with its uploaded file, carrying the period, sheet and
 * currency types, debtor and creditor totals, and creator details.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    /// <summary>
    /// FluentValidation picks SheetAddValidator through this attribute when the model is validated.
    /// </summary>
    [Validator(typeof(SheetAddValidator))]
    public class BalanceSheetAddModel : UploadFileModel, ICreatedByInfo, INameHolder
    {
        public string Name { get; set; }
        public int PeriodId { get; set; }
        public BalancesheetType BalancesheetType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public string Description { get; set; }
        public decimal TotalDebtor { get; set; }
        public decimal TotalCreditor { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
    }
}

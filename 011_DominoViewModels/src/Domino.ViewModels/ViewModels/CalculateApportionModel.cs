using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// مدل گره نسبتی
    /// </summary>
    public class CalculateApportionModel
    {
        /// <summary>
        /// فرم اطلاعاتی
        /// </summary>
        public DynamicDocumentViewModel Document { get; set; }
        /// <summary>
        /// جدول منبع
        /// </summary>
        public TableViewModel SourceTable { get; set; }
        /// <summary>
        /// جدول هزینه
        /// </summary>
        public TableViewModel ExpenseTable { get; set; }
        /// <summary>
        /// جدول مقصد
        /// </summary>
        public TableViewModel DestinationTable { get; set; }
        /// <summary>
        /// جدول نسبت تخصیص
        /// </summary>
        public TableViewModel ApportionTable { get; set; }
        /// <summary>
        /// مقدار نسبت تخصیص
        /// </summary>
        public string ApportionBaseName { get; set; }
        /// <summary>
        /// کدهای شرطی مسیردهی به حساب مقصد
        /// </summary>
        public List<ConditionalDestinationAccountCode> AccountCodes { get; set; }
        /// <summary>
        /// کد حساب پیشفرض مسیر مقصد
        /// </summary>
        public string DefaultAccountCode { get; set; }
        /// <summary>
        /// آیا محاسبه با جریان هم باید انجام شود
        /// </summary>
        public bool WithFlow { get; set; }
        /// <summary>
        /// شماره دوره مقایسه
        /// </summary>
        public int ReferencePeriodId { get; set; }
    }
}

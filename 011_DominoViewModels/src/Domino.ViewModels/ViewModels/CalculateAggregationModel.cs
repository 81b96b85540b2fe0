using Domino.CommonResource.Enums;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// مدل گره تجمیعی
    /// </summary>
    public class CalculateAggregationModel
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
        /// جدول مبنا
        /// </summary>
        public TableViewModel CalculationTable { get; set; }
        /// <summary>
        /// جدول نمایش نتیجه محاسبه
        /// </summary>
        public TableViewModel DestinationTable { get; set; }
        /// <summary>
        /// نوع گره تجمیع ریالی یا نرخ
        /// </summary>
        public AggregationType AggregationType { get; set; }
        /// <summary>
        /// شناسه دوره مقایسه
        /// </summary>
        public int ReferencePeriodId { get; set; }
        /// <summary>
        /// دوره محاسبه منبع
        /// </summary>
        public int? SourcePeriodId { get; set; }
        /// <summary>
        /// دوره مقایسه محاسبه منبع
        /// </summary>
        public int? SourcePeriodReferencePeriodId { get; set; }
        /// <summary>
        /// دوره محاسبه مبنا
        /// </summary>
        public int? CalculationPeriodId { get; set; }
        /// <summary>
        /// دوره مقایسه محاسبه مبنا
        /// </summary>
        public int? CalculationPeriodReferencePeriodId { get; set; }
    }
}

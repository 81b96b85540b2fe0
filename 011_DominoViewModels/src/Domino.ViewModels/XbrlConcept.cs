namespace Domino.ViewModels
{
    /// <summary>
    /// تعالیم دیکشنری که بدست می آید
    /// </summary>
    public class XbrlConcept
    {
        /// <summary>
        /// کلید مفهوم
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// کلید والد مفهوم
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// ترتیب در فهرست
        /// </summary>
        public int Priority { get; set; }
        /// <summary>
        /// عمق مفهوم در فهرست
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// نام والد مفهوم
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// نام مفهوم به فارسی
        /// </summary>
        public string StandardLabelFa { get; set; }
        /// <summary>
        /// نام مفهوم به انگلیسی
        /// </summary>
        public string StandardLabelEn { get; set; }
        /// <summary>
        /// نام مفهوم بدون پیشوند فضای نام
        /// </summary>
        public string ElementName { get; set; }
        /// <summary>
        /// نشان دهنده باشد IRFS یا GAAP
        /// </summary>
        public string Taxonomy { get; set; }
        /// <summary>
        /// توضیحات مفهوم به فارسی
        /// </summary>
        public string DocumentationLabelFa { get; set; }
        /// <summary>
        /// توضیحات مفهوم به انگلیسی
        /// </summary>
        public string DocumentationLabelEn { get; set; }
        /// <summary>
        /// نوع داده
        /// </summary>
        public string DataType { get; set; }
        /// <summary>
        /// نوع دوره زمانی
        /// </summary>
        public string PeriodType { get; set; }
        /// <summary>
        /// نوع حساب
        /// </summary>
        public string Balance { get; set; }
        /// <summary>
        /// بازگشتی که بودن تعیین می کند
        /// </summary>
        public string Abstract { get; set; }
        /// <summary>
        /// نل بودن مفهوم
        /// </summary>
        public string Nullable { get; set; }
    }
}

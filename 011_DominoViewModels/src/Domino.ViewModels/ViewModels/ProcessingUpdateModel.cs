namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// فرمت بروزرسانی پردازش
    /// </summary>
    public class ProcessingUpdateModel
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public ProcessingUpdateModel()
        {
            // Output starts as an empty object, so its fields can be set without creating it
            // first.
            Output = new ProcessOutputModel();
        }
        /// <summary>
        /// شماره پردازش
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// درصد پیشرفت
        /// </summary>
        public int? Percent { get; set; }
        /// <summary>
        /// سهم پیشرفت هر بازه زمانی
        /// </summary>
        public int Share { get; set; }
        /// <summary>
        /// خروجی نهایی
        /// </summary>
        public ProcessOutputModel Output { get; set; }
    }
}

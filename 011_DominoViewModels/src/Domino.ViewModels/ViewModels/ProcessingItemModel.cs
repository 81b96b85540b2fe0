using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// مدل پردازشهای در حال اجرا
    /// </summary>
    public class ProcessingItemModel : CommonResponse
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public ProcessingItemModel()
        {
            // Both lists start empty, so errors and output files can be added without a null
            // check.
            Errors = new List<ErrorMessage>();
            // OutputFiles is separate from the single OutputFile path; this model sets neither
            // from the other.
            OutputFiles = new List<FileProperty>();
        }
        /// <summary>
        /// شماره پردازش
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// عنوان پردازش
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// نوع پردازش
        /// </summary>
        public ProcessType ProcessType { get; set; }
        /// <summary>
        /// حالت پردازش
        /// </summary>
        public ProcessStatus ProcessStatus { get; set; }
        /// <summary>
        /// درصد پیشرفت
        /// </summary>
        public int Percent { get; set; }
        /// <summary>
        /// زمان باقی مانده تا پایان پردازش
        /// </summary>
        public long RemainingSeconds { get; set; }
        /// <summary>
        /// اطلاعات ورود به سرویس
        /// </summary>
        public object Input { get; set; }
        /// <summary>
        /// اطلاعات خروجی سرویس
        /// </summary>
        public object Output { get; set; }
        /// <summary>
        /// آدرس فایل خروجی
        /// </summary>
        public string OutputFile { get; set; }
        /// <summary>
        /// فایلهای خروجی
        /// </summary>
        public List<FileProperty> OutputFiles { get; set; }
    }
}

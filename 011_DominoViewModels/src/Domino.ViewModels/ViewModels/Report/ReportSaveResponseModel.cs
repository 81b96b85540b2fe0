using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels.Report
{
    /// <summary>
    /// پاسخ درخواست پیش نمایش
    /// </summary>
    public class ReportSaveResponseModel : CommonResponse
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public ReportSaveResponseModel()
        {
            // Both lists start empty, so errors and cell values can be added without a null check.
            BindErrors = new List<KeyValuePair>();
            CellsTag = new List<KeyValuePair>();
        }
        /// <summary>
        /// مجموعه خطاهای نگاشت گرهها
        /// </summary>
        public List<KeyValuePair> BindErrors { get; set; }
        /// <summary>
        /// مجموعه مقایر گرهها
        /// </summary>
        public List<KeyValuePair> CellsTag { get; set; }
    }
}

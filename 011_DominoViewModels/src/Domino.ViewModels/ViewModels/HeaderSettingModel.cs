using Domino.CommonResource.Enums;
namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// تنظیمات سربرگ و پاویس برگه اطلاعاتی
    /// </summary>
    public class HeaderSettingModel
    {
        /// <summary>
        /// نوع سربرگ
        /// </summary>
        public string DefaultHeader { get; set; }
        /// <summary>
        /// نوع پاویس
        /// </summary>
        public string DefaultFooter { get; set; }
        /// <summary>
        /// نوع سربرگ در بر گه فرد
        /// </summary>
        public string DefaultOddHeader { get; set; }
        /// <summary>
        /// نوع پاویس در بر گه فرد
        /// </summary>
        public string DefaultOddFooter { get; set; }
    }
}

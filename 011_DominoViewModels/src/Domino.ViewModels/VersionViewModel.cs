using System;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    /// <summary>
    /// مدل نسخه برنامه
    /// </summary>
    public class VersionViewModel
    {
        /// <summary>
        /// شناسه نسخه
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// عنوان
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// زمان شروع
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// زمان پایان نسخه
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// تغییرات موجود در نسخه
        /// </summary>
        public List<ChangeLogViewModel> ChangeLogs { get; set; }
    }
}

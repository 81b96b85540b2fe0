using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// پارامترهای filter تعدیل
    /// </summary>
    public class AdjustmentItemFilters
    {
        /// <summary>
        /// شماره تعدیل
        /// </summary>
        public int? AdjustmentId { get; set; }
        /// <summary>
        /// عبارت جستجو
        /// </summary>
        public string SearchKey { get; set; }
        /// <summary>
        /// شماره گره یا حساب
        /// </summary>
        public List<int> NodeIdList { get; set; }
        /// <summary>
        /// شماره شرکت
        /// </summary>
        public List<int> Companies { get; set; }
        /// <summary>
        /// مبلغ
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// نوع پارامتر
        /// </summary>
        public DisplayType? ItemDisplayType { get; set; }
        /// <summary>
        /// نوع حساب
        /// </summary>
        public AccountType? AccountType { get; set; }
        /// <summary>
        /// محدود کردن حسابهای جستجو
        /// </summary>
        public string CodeRange { get; set; }
        /// <summary>
        /// شماره کاربر
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// بند تکراری
        /// </summary>
        public bool Repeated { get; set; }
        /// <summary>
        /// بند بی اثر
        /// </summary>
        public bool JustIneffective { get; set; }
        /// <summary>
        /// شماره شرکت تلفیقی
        /// </summary>
        public int? ConsolidationCompany { get; set; }
    }
}

using Domino.CommonResource.Attributes;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;

namespace Domino.ViewModels
{
    /// <summary>
    /// شمای کاربر برای نمایش
    /// </summary>
    [ResourceClass]
    [Validator(typeof(UserViewModelValidator))]
    public class UserViewModel : UserAddModel, ITimeCreated, IAddedEntityModel
    {
        /// <summary>
        /// شناسه کاربر
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// قفل بودن حساب
        /// </summary>
        public bool Locked { get; set; }
        /// <summary>
        /// نام و نام خانوادگی
        /// </summary>
        public string FullName { get; set; }
        /// <summary>
        /// تعداد خطا در ورود
        /// </summary>
        public string AccessFailedCount { get; set; }
        /// <summary>
        /// زمان ایجاد
        /// </summary>
        public DateTime TimeCreated { get; set; }
        /// <summary>
        /// آيا رکورد به دیتابیس اضافه شده‌است
        /// </summary>
        public bool Added { get; set; }
    }
}

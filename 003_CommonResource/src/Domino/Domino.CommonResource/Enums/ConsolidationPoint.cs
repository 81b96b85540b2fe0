using Domino.CommonResource.Attributes;
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum ConsolidationPoint
    {
        [Description("آماده سازی اطلاعات")]
        Preparation,
        [Description("ثبت تغییرات وضعیت دوره های مشمول تلفیق")]
        ChangeConsolidationState,
        [Description("بازمحاسبه درختواره های نگاشت")]
        IntegrateMappingTrees,
        [Description("بازمحاسبه درختواره های تلفیقی عددی و مالی")]
        IntegrateSubTrees,
        [Description("به روزرسانی وضعیت درصدهای مالکیت")]
        ChangeOwnershipsState,
        [Description("بازمحاسبه درصدهای مالکیت غیرمستقیم")]
        CalculateIndirectOwnership,
        [Description("بلااثر کردن سندهای تعدیل مرتبط با شرکت های لغو تلفیق شده")]
        SetAdjustmentsToIneffective,
        [Description("حذف مقادیر بند سندهای بلااثر شده از کاربرگ")]
        CalculateIneffectiveAdjustmentItems,
        [Description("فعال(اثرگذار) کردن سندهای تعدیل مرتبط با شرکت های تلفیق شده")]
        SetAdjustmentsToEffective,
        [Description("افزودن مقادیر بند سندهای فعال شده به کاربرگ")]
        CalculateEffectiveAdjustmentItems,
        [Description("جستجو برای یافتن زنجیره تغییرات اسناد و فرمولها")]
        FindUpdateChain,
        [Description(" بازمحاسبه بند سندها و گره های فرمول دار")]
        CalculateFormulas,
        [Description("اجرای عملیات...")]
        Undefined,
        [Description("بازگردانی عملیات به درخواست کاربر ...")]
        Rollback,
        [Description("بازگردانی عملیات به دلیل بروز خطا ...")]
        RollbackAfterError,
    }
}

/*
 * Lists the stages and states a consolidation run can report, each with a Persian label in a
 * System.ComponentModel Description attribute that can be read by reflection. No member sets a
 * number, so values run 0 to 46 in declaration order: Preparation is 0, Undefined 12, None 33 and
 * Started 46. Because every value comes from position, inserting or reordering a member renumbers
 * every member after it, which matters wherever these are stored or exchanged as integers.
 */
using Domino.CommonResource.Attributes;
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum ConsolidationPoint
    {
        /// <summary>
        /// Preparation is 0 and therefore default(ConsolidationPoint), so an unset field reads as
        /// Preparation rather than None or Undefined.
        /// </summary>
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
        /// <summary>
        /// Undefined (12), whose label is a generic running-operation text, is a different value
        /// from None (33), whose label is only a dash; code testing for "no stage" has to choose
        /// which of the two it means.
        /// </summary>
        [Description("اجرای عملیات...")]
        Undefined,
        /// <summary>
        /// Rollback (13) and RollbackAfterError (14) are separate values from RollingBack (40) and
        /// RollingBackAfterError (41) further down, even though their labels are close.
        /// </summary>
        [Description("بازگردانی عملیات به درخواست کاربر ...")]
        Rollback,
        [Description("بازگردانی عملیات به دلیل بروز خطا ...")]
        RollbackAfterError,
        [Description("اعمال اسناد تعدیل")]
        AffectAdjustments,
        [Description("محاسبه")]
        Calculation,
        /// <summary>
        /// Seven members carry a two-letter suffix (AP, BC, KG, KK, KM, KQ, Ki, values 17 to 24).
        /// ConsolidationCalculate sits among them at 19. The suffixed members differ only in that
        /// suffix, which their labels repeat.
        /// </summary>
        [Description("تلفیق AP")]
        ConsolidationAP,
        [Description("تلفیق BC")]
        ConsolidationBC,
        [Description("محاسبه تلفیق")]
        ConsolidationCalculate,
        [Description("تلفیق KG")]
        ConsolidationKG,
        [Description("تلفیق KK")]
        ConsolidationKK,
        [Description("تلفیق KM")]
        ConsolidationKM,
        [Description("تلفیق KQ")]
        ConsolidationKQ,
        [Description("تلفیق Ki")]
        ConsolidationKi,
        [Description("ایجاد درختواره نگاشت و تراکنش")]
        CreatingMappingTreeAndTransaction,
        [Description("ایجاد درختواره تلفیقی و تراکنش")]
        CreatingSubTreeAndTransaction,
        [Description("خطا")]
        Error,
        [Description("محاسبه فرمول ها ناموفق بود")]
        FormulaCalculationFailed,
        [Description("تلفیق گروه")]
        GroupConsolidation,
        [Description("غیرفعال کردن امضاها و صفر کردن مقادیر")]
        InActiveSignaturesAndFillZeroes,
        [Description("بررسی داده های ورودی")]
        InputDataCheck,
        [Description("نگاشت")]
        Mapping,
        [Description("-")]
        None,
        [Description("مالکیت")]
        Ownership,
        [Description("آماده سازی")]
        Prepare,
        [Description("توقف فرآیند")]
        ProcessDown,
        [Description("بازمحاسبه اسناد تعدیل گروه")]
        RecalculateGroupAdjustments,
        [Description("بازمحاسبه پیوندهای دوره گروه")]
        RecalculatePeriodGroupLinks,
        [Description("بازگردانی ناموفق بود")]
        RollbackFailed,
        [Description("در حال بازگردانی")]
        RollingBack,
        [Description("در حال بازگردانی پس از خطا")]
        RollingBackAfterError,
        [Description("بازگردانی ثبت های دفتر کل درختواره نگاشت")]
        RollingBackGlEntriesForMappingTree,
        [Description("بازگردانی درختواره نگاشت")]
        RollingBackMappingTree,
        [Description("اجرای محاسبات نهایی")]
        RunningFinalCalculations,
        [Description("ذخیره فرمول ها")]
        SaveFormula,
        [Description("آغاز شد")]
        Started
    }
}

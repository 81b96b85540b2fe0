using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "controllerNames")]
    public enum ControllerName
    {
        // کاربران
        [ResourceEnumField(FaName = "کاربران", Group = "کاربران")]
        User = 2,
        [ResourceEnumField(FaName = "فعالیتهای کاربر", Group = "کاربران")]
        ActionLog = 9,
        [ResourceEnumField(FaName = "کاربران برخط", Group = "کاربران")]
        OnlineUser = 62,
        [ResourceEnumField(FaName = "دسترسی ها", Group = "کاربران")]
        Access = 8,
        [ResourceEnumField(FaName = "حساب کاربری", Group = "کاربران", Hidden = true)]
        Account = 44,

        // اطلاعات پایه
        [ResourceEnumField(FaName = "دوره مالی", Group = "اطلاعات پایه")]
        Period = 6,
        [ResourceEnumField(FaName = "شرکت های تابعه", Group = "اطلاعات پایه")]
        Company = 1,
        [ResourceEnumField(FaName = "اطلاعات شرکت ها", Group = "اطلاعات پایه")]
        CompanyInfo = 61,

        // درختواره ها
        [ResourceEnumField(FaName = "فهرست درختواره", Group = "درختواره ها")]
        Tree = 4,
        [ResourceEnumField(FaName = "ویرایشگر درختواره", Group = "درختواره ها")]
        Node = 5,

        // جدول های محاسبات
        [ResourceEnumField(FaName = "جدول های محاسبات", Group = "محاسبات")]
        DynamicTable = 49,
        [ResourceEnumField(FaName = "دیتای جدول محاسبات", Group = "محاسبات", Hidden = true)]
        DynamicTableData = 60,

        //روال های محاسبه
        [ResourceEnumField(FaName = "روال های محاسبه", Group = "محاسبات")]
        DynamicDocument = 50,

        //عملیات
        [ResourceEnumField(FaName = "فایل تراز", Group = "عملیات")]
        BalanceSheet = 13,
        [ResourceEnumField(FaName = "نگاشت", Group = "عملیات")]
        Mapping = 16,
        [ResourceEnumField(FaName = "الگوی نگاشت", Group = "عملیات")]
        MappingRule = 59,
        [ResourceEnumField(FaName = "اسناد اصلاحی و طبقه بندی", Group = "عملیات")]
        AdjustmentDocument = 10,
        [ResourceEnumField(FaName = "بندهای سند اصلاحی و طبقه بندی", Group = "عملیات")]
        AdjustmentDocumentItem = 32,
        [ResourceEnumField(FaName = "بررسی صورت های مالی شرکتهای تابعه", Group = "عملیات")]
        GroupPeriod = 37,
        [ResourceEnumField(FaName = " شرکتهای مشمول تلفیق", Group = "عملیات")]
        Consolidate = 39,

        // گزارشات
        [ResourceEnumField(FaName = "کاربرگ", Group = "گزارشات")]
        BalanceReport = 12,

        // یادداشت های همراه
        [ResourceEnumField(FaName = "قالب جدول", Group = "یادداشت های همراه")]
        TableTemplate = 20,
        [ResourceEnumField(FaName = "ساختار جدول", Group = "یادداشت های همراه")]
        TableStructure = 19,
        [ResourceEnumField(FaName = "مجله", Group = "یادداشت های همراه")]
        Magazine = 7,

        // سایر
        [ResourceEnumField(FaName = "نامشخص", Group = "سایر")]
        NoName = 0,
        [ResourceEnumField(FaName = "مدیریت ارتباط", Group = "سایر")]
        Connection = 53,
        [ResourceEnumField(FaName = " تغییرات نرم افزار", Group = "سایر")]
        ChangeLog = 36,
        [ResourceEnumField(FaName = "عمومی", Group = "سایر")]
        Common = 54,
        [ResourceEnumField(FaName = "سرویس سامانه اکسیر", Group = "سایر", Hidden = true)]
        DominoEndpoint = 56,
        [ResourceEnumField(FaName = "تولید فایل خروجی", Group = "سایر")]
        FileGenerator = 52,
        [ResourceEnumField(FaName = "راهنما", Group = "سایر")]
        Help = 41,
        [ResourceEnumField(FaName = "پردازش", Group = "سایر", Hidden = true)]
        Process = 55,
        [ResourceEnumField(FaName = "لیست ها", Group = "سایر", Hidden = true)]
        SelectList = 57,
    }
}

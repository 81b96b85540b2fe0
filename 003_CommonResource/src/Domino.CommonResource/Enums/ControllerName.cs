/*
 * Gives a fixed number to each controller name. ResourceEnumField attributes supply a Persian
 * label and a Group label, and on some members also Hidden = true. Numbers are explicit and not
 * contiguous, ranging from 0 to 144, so declaration order says nothing about value. Many members
 * are aliases written as Name = OtherMember: they share the target's number, carry no attribute of
 * their own, and make the set of names larger than the set of distinct values.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "controllerNames")]
    public enum ControllerName
    {
        // کاربران
        [ResourceEnumField(FaName = "کاربران", Group = "کاربران")]
        User = 2,
        /// <summary>
        /// The Group strings used in this enum are the same text as the FaName labels of the Menu
        /// members Users, BasicInfo, Trees, Tables, Operation, Reports and Notes. The exception is
        /// the catch-all "سایر", which no Menu member carries.
        /// </summary>
        [ResourceEnumField(FaName = "فعالیتهای کاربر", Group = "کاربران")]
        ActionLog = 9,
        [ResourceEnumField(FaName = "کاربران برخط", Group = "کاربران")]
        OnlineUser = 62,
        [ResourceEnumField(FaName = "دسترسی ها", Group = "کاربران")]
        Access = 8,
        /// <summary>
        /// Hidden = true is set here and on four other members: DynamicTableData, DominoEndpoint,
        /// Process and SelectList. Account (44) is a different value from AccountController (63).
        /// </summary>
        [ResourceEnumField(FaName = "حساب کاربری", Group = "کاربران", Hidden = true)]
        Account = 44,

        // اطلاعات پایه
        [ResourceEnumField(FaName = "دوره مالی", Group = "اطلاعات پایه")]
        Period = 6,
        /// <summary>
        /// Company (1) is the lowest non-zero value. CompanyInfo (61) is separate, and the Form and
        /// FormData aliases also point to it.
        /// </summary>
        [ResourceEnumField(FaName = "شرکت های تابعه", Group = "اطلاعات پایه")]
        Company = 1,
        [ResourceEnumField(FaName = "اطلاعات شرکت ها", Group = "اطلاعات پایه")]
        CompanyInfo = 61,

        // درختواره ها
        [ResourceEnumField(FaName = "فهرست درختواره", Group = "درختواره ها")]
        Tree = 4,
        /// <summary>
        /// Node (5) is also named NodeCompanyValue. Tree (4) is also named Accounting, Reports and
        /// TreeController.
        /// </summary>
        [ResourceEnumField(FaName = "ویرایشگر درختواره", Group = "درختواره ها")]
        Node = 5,

        // جدول های محاسبات
        [ResourceEnumField(FaName = "جدول های محاسبات", Group = "محاسبات")]
        DynamicTable = 49,
        /// <summary>
        /// DynamicTableCompanyValue and DynamicTableSearch both alias this member, so all three
        /// names parse to 60.
        /// </summary>
        [ResourceEnumField(FaName = "دیتای جدول محاسبات", Group = "محاسبات", Hidden = true)]
        DynamicTableData = 60,

        //روال های محاسبه
        [ResourceEnumField(FaName = "روال های محاسبه", Group = "محاسبات")]
        DynamicDocument = 50,

        //عملیات
        [ResourceEnumField(FaName = "فایل تراز", Group = "عملیات")]
        BalanceSheet = 13,
        /// <summary>
        /// Mapping (16) and MappingRule (59) are different values from the later
        /// MappingChartOfAccount (109) and MappingSheet (110), which are not aliases.
        /// </summary>
        [ResourceEnumField(FaName = "نگاشت", Group = "عملیات")]
        Mapping = 16,
        [ResourceEnumField(FaName = "الگوی نگاشت", Group = "عملیات")]
        MappingRule = 59,
        /// <summary>
        /// AdjustmentDocument (10) is also named Adjustment, AdjustmentController and PP.
        /// AdjustmentDocumentItem (32) is also named AdjustmentItem, AdjustmentItemController and
        /// ReportTable.
        /// </summary>
        [ResourceEnumField(FaName = "اسناد اصلاحی و طبقه بندی", Group = "عملیات")]
        AdjustmentDocument = 10,
        [ResourceEnumField(FaName = "بندهای سند اصلاحی و طبقه بندی", Group = "عملیات")]
        AdjustmentDocumentItem = 32,
        [ResourceEnumField(FaName = "بررسی صورت های مالی شرکتهای تابعه", Group = "عملیات")]
        GroupPeriod = 37,
        /// <summary>
        /// This FaName begins with a space, as does the ChangeLog label, so an exact text match on
        /// labels has to include it.
        /// </summary>
        [ResourceEnumField(FaName = " شرکتهای مشمول تلفیق", Group = "عملیات")]
        Consolidate = 39,

        // گزارشات
        [ResourceEnumField(FaName = "کاربرگ", Group = "گزارشات")]
        BalanceReport = 12,

        // یادداشت های همراه
        [ResourceEnumField(FaName = "قالب جدول", Group = "یادداشت های همراه")]
        TableTemplate = 20,
        /// <summary>
        /// TableStructure (19) is also named TableTemplateBuilder. TableTemplate (20) has five
        /// aliases: PPB, ReportTemplate, ReportTemplateController, TableTemplateController and
        /// TableTemplates.
        /// </summary>
        [ResourceEnumField(FaName = "ساختار جدول", Group = "یادداشت های همراه")]
        TableStructure = 19,
        /// <summary>
        /// Magazine (7) also answers to ComparativeStatements and FinancialStatement.
        /// </summary>
        [ResourceEnumField(FaName = "مجله", Group = "یادداشت های همراه")]
        Magazine = 7,

        // سایر
        [ResourceEnumField(FaName = "نامشخص", Group = "سایر")]
        NoName = 0,
        /// <summary>
        /// NoName is 0, so default(ControllerName) reads as NoName. The None alias at the end names
        /// the same value.
        /// </summary>
        [ResourceEnumField(FaName = "مدیریت ارتباط", Group = "سایر")]
        Connection = 53,
        [ResourceEnumField(FaName = " تغییرات نرم افزار", Group = "سایر")]
        ChangeLog = 36,
        [ResourceEnumField(FaName = "عمومی", Group = "سایر")]
        Common = 54,
        /// <summary>
        /// DominoEndpoint (56) is hidden and is also named Endpoint.
        /// </summary>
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
        /// <summary>
        /// From here on, every labelled member uses the "سایر" group.
        /// </summary>
        [ResourceEnumField(FaName = "حساب ها", Group = "سایر")]
        AccountController = 63,
        [ResourceEnumField(FaName = "گروه حساب ها", Group = "سایر")]
        AccountGroupController = 64,
        [ResourceEnumField(FaName = "ارتباط حساب ها", Group = "سایر")]
        AccountRelationController = 65,
        /// <summary>
        /// The aliases from here on are mostly in alphabetical order. Enum.GetName or ToString on a
        /// shared value may return either the alias or the original name, so compare values, not
        /// name strings.
        /// </summary>
        Accounting = Tree,
        Adjustment = AdjustmentDocument,
        AdjustmentController = AdjustmentDocument,
        AdjustmentItem = AdjustmentDocumentItem,
        AdjustmentItemController = AdjustmentDocumentItem,
        /// <summary>
        /// Values between 66 and 144 are not all taken; for example 66 to 70, 72, 73, 84 and 92 to
        /// 95 are free. Check for clashes before adding a number.
        /// </summary>
        [ResourceEnumField(FaName = "قالب هشدار", Group = "سایر")]
        AlertTemplate = 71,
        AnnexManagement = BalanceReport,
        /// <summary>
        /// ApiConnection and ExternalSupportingSchedulesCategoryTables both equal DynamicTable
        /// (49).
        /// </summary>
        ApiConnection = DynamicTable,
        [ResourceEnumField(FaName = "بانک", Group = "سایر")]
        Bank = 74,
        [ResourceEnumField(FaName = "اطلاعات جداول پایه", Group = "سایر")]
        BaseTableInformation = 75,
        [ResourceEnumField(FaName = "کدینگ حساب ها", Group = "سایر")]
        COA = 76,
        [ResourceEnumField(FaName = "دسته بندی ها", Group = "سایر")]
        CategoryController = 77,
        [ResourceEnumField(FaName = "چک", Group = "سایر")]
        Cheque = 78,
        [ResourceEnumField(FaName = "لیست انتخابی", Group = "سایر")]
        Combo = 79,
        [ResourceEnumField(FaName = "مدیریت زبان شرکت", Group = "سایر")]
        CompanyCultureManagement = 80,
        [ResourceEnumField(FaName = "گروه شرکت ها", Group = "سایر")]
        CompanyGroup = 81,
        [ResourceEnumField(FaName = "مدیریت گره های شرکت", Group = "سایر")]
        CompanyNodeManagement = 82,
        [ResourceEnumField(FaName = "شرکای شرکت", Group = "سایر")]
        CompanyPartner = 83,
        ComparativeStatements = Magazine,
        [ResourceEnumField(FaName = "شرح شرط ها", Group = "سایر")]
        ConditionDescriptionController = 85,
        [ResourceEnumField(FaName = "نقشه تلفیق", Group = "سایر")]
        ConsolidationMap = 86,
        [ResourceEnumField(FaName = "محتوا", Group = "سایر")]
        ContentController = 87,
        [ResourceEnumField(FaName = "نوع محتوا", Group = "سایر")]
        ContentType = 88,
        [ResourceEnumField(FaName = "ارز", Group = "سایر")]
        Currency = 89,
        [ResourceEnumField(FaName = "کارمزد مشتری", Group = "سایر")]
        CustomerFee = 90,
        [ResourceEnumField(FaName = "اتصال داده", Group = "سایر")]
        DataConnection = 91,
        /// <summary>
        /// DynamicDocument (50) has three names in all: DynamicDocument, DynamicDocumentSection and
        /// ExternalDocumentUploadsCategoryDocuments.
        /// </summary>
        DynamicDocumentSection = DynamicDocument,
        DynamicTableCompanyValue = DynamicTableData,
        DynamicTableSearch = DynamicTableData,
        Endpoint = DominoEndpoint,
        [ResourceEnumField(FaName = "حقوق مالکانه", Group = "سایر")]
        Equity = 96,
        ExternalDocumentUploadsCategoryDocuments = DynamicDocument,
        ExternalSupportingSchedulesCategoryTables = DynamicTable,
        [ResourceEnumField(FaName = "بارگذاری فایل", Group = "سایر")]
        FileUploaderController = 99,
        [ResourceEnumField(FaName = "فیلترها", Group = "سایر")]
        FilterController = 100,
        FinancialStatement = Magazine,
        Form = CompanyInfo,
        FormData = CompanyInfo,
        /// <summary>
        /// Generic equals Common (54).
        /// </summary>
        Generic = Common,
        [ResourceEnumField(FaName = "گروه", Group = "سایر")]
        Group = 105,
        [ResourceEnumField(FaName = "تاریخچه", Group = "سایر")]
        HistoryController = 106,
        /// <summary>
        /// LocalConnection, AnnexManagement and Worksheet all equal BalanceReport (12).
        /// </summary>
        LocalConnection = BalanceReport,
        [ResourceEnumField(FaName = "مکان", Group = "سایر")]
        Location = 108,
        [ResourceEnumField(FaName = "نگاشت کدینگ حساب ها", Group = "سایر")]
        MappingChartOfAccount = 109,
        [ResourceEnumField(FaName = "نگاشت کاربرگ", Group = "سایر")]
        MappingSheet = 110,
        /// <summary>
        /// ModuleConnection equals BalanceSheet (13), not BalanceReport (12).
        /// </summary>
        ModuleConnection = BalanceSheet,
        NodeCompanyValue = Node,
        [ResourceEnumField(FaName = "اعلان ها", Group = "سایر")]
        NotificationController = 113,
        [ResourceEnumField(FaName = "سفارش", Group = "سایر")]
        Order = 114,
        PP = AdjustmentDocument,
        PPB = TableTemplate,
        [ResourceEnumField(FaName = "اشخاص", Group = "سایر")]
        Person = 117,
        [ResourceEnumField(FaName = "فهرست قیمت", Group = "سایر")]
        PriceMenu = 118,
        [ResourceEnumField(FaName = "اولویت", Group = "سایر")]
        Priority = 119,
        [ResourceEnumField(FaName = "پروژه", Group = "سایر")]
        Project = 120,
        [ResourceEnumField(FaName = "پرسش ها", Group = "سایر")]
        QuestionController = 121,
        [ResourceEnumField(FaName = "گزینه های پرسش", Group = "سایر")]
        QuestionOptionController = 122,
        [ResourceEnumField(FaName = "نقشه ارتباطات", Group = "سایر")]
        RelationsMap = 123,
        ReportTable = AdjustmentDocumentItem,
        ReportTemplate = TableTemplate,
        ReportTemplateController = TableTemplate,
        Reports = Tree,
        [ResourceEnumField(FaName = "جستجو", Group = "سایر")]
        SearchController = 128,
        [ResourceEnumField(FaName = "بخش", Group = "سایر")]
        Segment = 129,
        [ResourceEnumField(FaName = "موضوعات", Group = "سایر")]
        SubjectController = 130,
        TableTemplateBuilder = TableStructure,
        TableTemplateController = TableTemplate,
        TableTemplates = TableTemplate,
        /// <summary>
        /// TemplateGroup equals GroupPeriod (37).
        /// </summary>
        TemplateGroup = GroupPeriod,
        [ResourceEnumField(FaName = "اشخاص ثالث", Group = "سایر")]
        Thirdparty = 135,
        [ResourceEnumField(FaName = "پرسش های پرتکرار", Group = "سایر")]
        TopQuestionController = 136,
        TreeController = Tree,
        [ResourceEnumField(FaName = "ارتباط درختواره ها", Group = "سایر")]
        TreesRelation = 138,
        /// <summary>
        /// UserAction equals ActionLog (9).
        /// </summary>
        UserAction = ActionLog,
        [ResourceEnumField(FaName = "مدیریت کاربران", Group = "سایر")]
        UserManagement = 140,
        [ResourceEnumField(FaName = "خودرو", Group = "سایر")]
        Vehicle = 141,
        [ResourceEnumField(FaName = "برند خودرو", Group = "سایر")]
        VehicleBrand = 142,
        [ResourceEnumField(FaName = "مدل خودرو", Group = "سایر")]
        VehicleModel = 143,
        [ResourceEnumField(FaName = "گردش کار", Group = "سایر")]
        WorkFlow = 144,
        Worksheet = BalanceReport,
        None = NoName
    }
}

/*
 * Declares the shared enumerations for process runs, queries, reports, rounding, rule errors,
 * login states, security settings, trees, values and worksheets, each mapping names onto integer
 * codes. Many members are aliases assigned another member's value, so different names compare
 * equal, parse to the same number and cannot be told apart once stored. Labelled enums carry
 * ResourceEnum with an array name, and their fields carry ResourceEnumField with a Persian label
 * and sometimes a Name, group, colour or TableEnums.DataType, all readable through reflection on
 * the field. Four enums are byte-backed, so every value in them must fit 0 to 255.
 */
using Domino.CommonResource.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    /// <summary>
    /// Seven primary states run 0 to 6, plus Publish at 11, and every other name is an alias; for
    /// example Failed and Error both equal 5 (DoneWithError). Because aliases share a value,
    /// Enum.ToString on 3 may print CanceledByUser, Cancel, Stop or another alias, and a switch
    /// cannot hold separate case labels for Canceled and CanceledByUser, since duplicate case
    /// values do not compile.
    /// </summary>
    public enum ProcessStatus
    {
        Unknown = 0,
        InProgress = 1,
        Rollbacking = 2,
        CanceledByUser = 3,
        DoneSuccessfully = 4,
        DoneWithError = 5,
        InQueue = 6,
        Aborted = CanceledByUser,
        Active = InProgress,
        AtWork = InProgress,
        Cancel = CanceledByUser,
        Canceled = CanceledByUser,
        Cancelled = CanceledByUser,
        Done = DoneSuccessfully,
        DoneSuccess = DoneSuccessfully,
        Error = DoneWithError,
        Failed = DoneWithError,
        INPROGRESS = InProgress,
        NotYetProcessedTask = InQueue,
        Processing = InProgress,
        Progressing = InProgress,
        /// <summary>
        /// Publish is the only value outside 0 to 6; 7 to 10 have no member, so Enum.IsDefined
        /// returns false for them.
        /// </summary>
        Publish = 11,
        Queued = InQueue,
        /// <summary>
        /// Reverting equals 3 (CanceledByUser), not Rollbacking at 2, so code that tests for
        /// Rollbacking does not match a value stored as Reverting.
        /// </summary>
        Reverting = CanceledByUser,
        Running = InProgress,
        Started = InProgress,
        Stop = CanceledByUser
    }
    /// <summary>
    /// Six primary kinds run 1 to 6 and there is no zero member, so default(ProcessType) is 0 and
    /// matches no name. The aliases fold job names onto these kinds; for example
    /// MagazinePdfGenerate and CreatePdf both equal 2 (PdfCreation), and StartConsolidation and
    /// ConsolidateOwnerships both equal 5.
    /// </summary>
    public enum ProcessType
    {
        DynamicDocumentCalculation = 1,
        PdfCreation = 2,
        NodeDelete = 3,
        NodeReport = 4,
        Consolidation = 5,
        Connection = 6,
        ConsolidateOwnerships = Consolidation,
        CreatePdf = PdfCreation,
        Document = DynamicDocumentCalculation,
        GetStatement = NodeReport,
        MagazinePdfGenerate = PdfCreation,
        StartConsolidation = Consolidation
    }

    /// <summary>
    /// Has one member at 1; an unset field holds 0, which is not a defined value.
    /// </summary>
    public enum ProductInfo
    {
        FingerPrint = 1,
    }

    /// <summary>
    /// Fifteen primary query kinds run 1 to 15 and the Get and Nodes names are aliases of them. For
    /// example GetNodeAncestors equals 15 (AncestorsOfList), while GetDescendents equals 5
    /// (Children), not 11 (SelectDescendentsByIdList), and GetFormulasByCodeList equals 12
    /// (SelectByConsolidateCompany).
    /// </summary>
    public enum QueryType
    {
        Record = 1,
        Parent = 2,
        SelectByIdList = 3,
        SelectByCodeList = 4,
        Children = 5,
        FirstChild = 6,
        AncestorsWithChildren = 7,
        ConsolidationBranch = 8,
        AncestorsOfListWithChildren = 9,
        NodesWithSimilarName = 10,
        SelectDescendentsByIdList = 11,
        SelectByConsolidateCompany = 12,
        SelectConsolidationBranches = 13,
        SelectConsolidationNodes = 14,
        AncestorsOfList = 15,
        GetDescendents = Children,
        GetFormulasByCodeList = SelectByConsolidateCompany,
        GetNode = Record,
        GetNodeAncestors = AncestorsOfList,
        GetNodeEffected = ConsolidationBranch,
        GetNodeFormulas = SelectConsolidationNodes,
        NodesByCodeList = SelectByCodeList,
        NodesByIdList = SelectByIdList,
        NodesDescendents = SelectDescendentsByIdList,
        SingleNode = Record
    }

    /// <summary>
    /// Primary entities run 1 to 15 and NodeReport alone takes its own value, 22, so 16 to 21 have
    /// no member. Each other trailing member repeats an earlier value; for example UserActivity is
    /// 13 (ActionLog) and WorksheetGroupTrial is 3 (TrialBalanceForGroup).
    /// </summary>
    public enum ReportEntity
    {
        AdjustmentItems = 1,
        TrialBalanceForCompany = 2,
        TrialBalanceForGroup = 3,
        TotalBalanceForGroup = 4,
        SimpleBalanceSheet = 5,
        CompleteBalanceSheet = 6,
        TreeNodes = 7,
        MappingRulePreview = 8,
        MappingRuleResult = 9,
        NodeMappingReport = 10,
        ConsolidateNodesReport = 11,
        CompanyInfo = 12,
        ActionLog = 13,
        BindCell = 14,
        Adjustment = 15,
        AdjustmentItem = AdjustmentItems,
        BalanceSheetComplete = CompleteBalanceSheet,
        BalanceSheetSimple = SimpleBalanceSheet,
        CellBind = BindCell,
        CompanyInfoReport = CompanyInfo,
        NodeMapping = NodeMappingReport,
        NodeReport = 22,
        NodeValue = TreeNodes,
        UserActivity = ActionLog,
        WorksheetCompanyTrial = TrialBalanceForCompany,
        WorksheetGroupTotal = TotalBalanceForGroup,
        WorksheetGroupTrial = TrialBalanceForGroup
    }

    /// <summary>
    /// Numbering starts at 0, so default(ReportFunctions) is Sum and an unset field reads as a sum.
    /// </summary>
    public enum ReportFunctions
    {
        Sum = 0,
        Avg = 1,
        Max = 2,
        Min = 3,
        GSum = 4,
        CSum = 5,
    }

    /// <summary>
    /// Has no zero member, so an unset field holds 0 and is neither Pdf nor Excel.
    /// </summary>
    public enum ReportType
    {
        Pdf = 1,
        Excel = 2

    }

    /// <summary>
    /// Values 1 to 4 each carry a label; 0 has no member, so an uninitialised field does not equal
    /// Default.
    /// </summary>
    [ResourceEnum(ArrayName = "roundingApproach")]
    public enum RoundingApproach
    {
        [ResourceEnumField(FaName = "رند کردن خودکار (پیش فرض)")]
        Default = 1,
        [ResourceEnumField(FaName = "رند کردن رو به بالا")]
        Ceiling = 2,
        [ResourceEnumField(FaName = "رند کردن رو به پایین")]
        Floor = 3,
        [ResourceEnumField(FaName = "بدون رند کردن")]
        NoRounding = 4,
    }

    /// <summary>
    /// RuleBase and Taxonomy are the only enums in this file whose attributes also set Name, a
    /// lowercase key beside the label. None at 0 is the default value and uses a dash for both Name
    /// and FaName.
    /// </summary>
    [ResourceEnum(ArrayName = "ruleBase")]
    public enum RuleBase
    {
        [ResourceEnumField(Name = "-", FaName = "-")]
        None = 0,
        [ResourceEnumField(Name = "code", FaName = "کد")]
        Code = 1,
        [ResourceEnumField(Name = "length", FaName = "تعداد کاراکتر کد")]
        Length = 2
    }

    /// <summary>
    /// Labels here come from System.ComponentModel.DescriptionAttribute rather than
    /// ResourceEnumField, so they are found on a different attribute than the other labelled enums.
    /// Codes run 0 to 13 and then 15 and 16; 14 is unassigned.
    /// </summary>
    public enum RuleErrorType
    {
        [Description("بدون خطا")]
        NoError = 0,

        [Description("کد حساب در درختواره موجود نمی باشد")]
        NodeNotFound = 1,

        [Description("کد حساب مربوط به یک شاخه بوده و امکان انجام نگاشت روی آن وجود ندارد")]
        NodeIsBranch = 2,
        [Description("کد حساب مربوط به یک برگ توسعه داده شده بوده و امکان انجام نگاشت روی آن وجود ندارد")]
        NodeIsExtendedLeaf = 3,

        [Description("کد حساب در زیرمجموعه گره مقصد الگو یافت نشد اما در مکان دیگری در درختواره وجود دارد")]
        NodeIsNotBranchDescendent = 4,
        [Description("گره مقصد یک شاخه مشمول تلفیق است و امان ساخت برگ با کد حساب مورد نیاز در زیر آن وجود ندارد")]
        NodeIsConsolidationBranch = 5,
        [Description("کد حساب مورد نظر قبلا برای گره دیگری انتخاب شده است و امکان ساخت برگ جدید با این کد حساب وجود ندارد")]
        NodeWithRepeatedCodeCantBeBuilt = 6,
        [Description("تمام کدهای مطابق با الگوی کد درختواره استفاده شده اند و امکان ساخت الگوی جدید وجود ندارد")]
        NodeSystematicCodeCantBeBuilt = 7,
        [Description("امکان نگاشت داده به گره توسعه داده شده وجود ندارد")]
        CantMapDataToExpandedNode = 8,
        [Description("امکان تطبیق با شاخه های غیر خالی وجود ندارد")]
        CantMatchWithBranchNodesNotEmpty = 9,
        [Description("امکان تطبیق با برگ ها وجود ندارد")]
        CantMatchWithLeafNodes = 10,
        [Description("داده در زیرمجموعه گره مقصد قرار ندارد")]
        DataIsNotUnderTheDestinationNode = 11,
        [Description("فضای خالی برای قرار دادن داده در گره مقصد وجود ندارد")]
        NoAvailableRoomToPlaceDataOnTheDestinationNode = 12,
        [Description("گره ها از قبل در دوره وجود دارند")]
        NodesAlreadyExistInPeriod = 13,
        /// <summary>
        /// None carries no Description of its own; it is 0 like NoError, so an attribute lookup on
        /// the field named None finds nothing, while turning 0 back into a name may give either
        /// None or NoError.
        /// </summary>
        None = NoError,
        [Description("کد کافی برای گره جدید وجود ندارد")]
        NotEnoughCodeForNewNode = 15,
        [Description("قرار دادن در برگ امکان پذیر نیست")]
        PlacementToLeafIsNotPossible = 16
    }

    /// <summary>
    /// Starts at 0, so the default value is Preview.
    /// </summary>
    public enum RuleExcelType
    {
        Preview = 0,
        Result = 1,
    }

    /// <summary>
    /// Five states run 0 to 4 and the rest fold outside status words onto them; for example
    /// PasswordExpired and NeedPassword equal PasswordRequired (4), NEW_ACCOUNT and UnClaimed equal
    /// Waiting (1), and Ok, Claimed and PasswordProvided equal Succeed (3). An expired password and
    /// a missing one therefore store the same number.
    /// </summary>
    public enum SSOLoginStatus
    {
        Unknown = 0,
        Waiting = 1,
        Failed = 2,
        Succeed = 3,
        PasswordRequired = 4,
        ACCOUNT_PROPOSED = Succeed,
        Claimed = Succeed,
        NEW_ACCOUNT = Waiting,
        NeedPassword = PasswordRequired,
        Ok = Succeed,
        PasswordExpired = PasswordRequired,
        PasswordProvided = Succeed,
        Started = Waiting,
        UnClaimed = Waiting
    }

    /// <summary>
    /// Starts at 0, so an unset field reads as Company.
    /// </summary>
    public enum ScopeAccess
    {
        Company = 0,
        User = 1,
    }

    /// <summary>
    /// Setting keys, each labelled with a group and a TableEnums.DataType telling whether the
    /// setting holds a Bool, Int or String; inside this namespace TableEnums resolves to the child
    /// namespace Domino.CommonResource.Enums.TableEnums. Numbers are explicit and not in
    /// declaration order (SecureMode is 12, TokenExpirationHours is 5), so the regions only group
    /// members for reading and moving a member between regions changes no value. Values 1 to 4 and
    /// 7 have no member, and there is no zero member.
    /// </summary>
    public enum SecurityItem
    {
        #region tenzimat piyshrfeteh

        // حالت امنیت - تغییر مقدار این مورد سبب راه اندازی مجدد برنامه و لاگ اوت تمامی کاربران حاضر در سیستم می شود SecureMode
        [ResourceEnumField(FaName = "فعالسازی حالت امنیت - تغییر مقدار این مورد سبب راه اندازی مجدد برنامه و لاگ اوت تمامی کاربران حاضر در سیستم می شود",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Bool)]
        SecureMode = 12,

        // فعال بودن ssl HttpsEnabled
        [ResourceEnumField(FaName = "فعال بودن ssl",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Bool)]
        HttpsEnabled = 14,

        // فعالسازی امکان مسدودسازی IP های خاص EnableIpBlock
        [ResourceEnumField(FaName = "فعالسازی امکان مسدودسازی IP های خاص",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Bool)]
        EnableIpBlock = 36,

        // فعالسازی لاگ برداری خطاهای هندل نشده EnableElmah
        [ResourceEnumField(FaName = "فعالسازی لاگ برداری خطاهای هندل نشده ",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Bool)]
        EnableElmah = 39,

        // مدت زمان انقضای توکن TokenExpirationHours
        [ResourceEnumField(FaName = "مدت زمان انقضای توکن (ساعت)",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Int)]
        TokenExpirationHours = 5,

        // فعال شدن موارد امنیتی isIran
        [ResourceEnumField(FaName = "فعال شدن موارد امنیتی isIran",
            Group = "تنظیمات پیشرفته", DataType = TableEnums.DataType.Bool)]
        ForIsIran = 100,

        #endregion tenzimat piyshrfeteh

        #region safe logine

        //  فعالسازی تکمیل خودکار در صفحه لاگین LoginAutoComplete
        [ResourceEnumField(FaName = "فعالسازی تکمیل خودکار در صفحه لاگین",
            Group = "صفحه لاگین", DataType = TableEnums.DataType.Bool)]
        LoginAutoComplete = 6,

        // نمایش کپچا ShowCaptcha
        [ResourceEnumField(FaName = "نمایش کپچا",
            Group = "صفحه لاگین", DataType = TableEnums.DataType.Bool)]
        ShowCaptcha = 10,

        // عدم بررسی صحت کپچا IgnoreCaptcha
        [ResourceEnumField(FaName = "عدم بررسی صحت کپچا",
            Group = "صفحه لاگین", DataType = TableEnums.DataType.Bool)]
        IgnoreCaptcha = 11,
        #endregion safe logine

        #region safe password

        // حداقل کاراکتر مجاز برای رمز عبور PasswordMinChar
        [ResourceEnumField(FaName = "حداقل کاراکتر مجاز برای رمز عبور",
            Group = "رمز عبور", DataType = TableEnums.DataType.Int)]
        PasswordMinChar = 32,

        //  فعالسازی زمان انقضا برای رمز عبور  PasswordExpiration
        [ResourceEnumField(FaName = "فعالسازی زمان انقضا برای رمز عبور",
            Group = "رمز عبور", DataType = TableEnums.DataType.Bool)]
        PasswordExpiration = 8,

        // زمان انقضای رمز عبور PasswordDueMonth
        [ResourceEnumField(FaName = "زمان انقضای رمز عبور(ماه)",
            Group = "رمز عبور", DataType = TableEnums.DataType.Int)]
        PasswordDueMonth = 9,

        // فعالسازی امکان ورود با رمز یکبار مصرف ShowOneTimePassword
        [ResourceEnumField(FaName = "فعالسازی امکان ورود با رمز یکبار مصرف",
            Group = "رمز عبور", DataType = TableEnums.DataType.Bool)]
        ShowOneTimePassword = 26,

        #endregion safe password

        #region safe  user

        //  فعالسازی باز شدن خودکار قفل حساب کاربری بعد از مدت زمان مشخص EnableAutoUserUnLock
        [ResourceEnumField(FaName = "فعالسازی باز شدن خودکار قفل حساب کاربری بعد از مدت زمان مشخص",
            Group = "حساب کاربری", DataType = TableEnums.DataType.Bool)]
        EnableAutoUserUnLock = 17,

        // مدت زمان قفل ماندن حساب کاربری قبل از باز شدن خودکار UserLockDurationHour
        [ResourceEnumField(FaName = "مدت زمان قفل ماندن حساب کاربری قبل از باز شدن خودکار",
            Group = "حساب کاربری", DataType = TableEnums.DataType.Int)]
        UserLockDurationHour = 18,

        // لاگ اوت خودکار کاربر در صورت تغییر مشخصات حساب کاربری LogoutByAccountChange
        [ResourceEnumField(FaName = "لاگ اوت خودکار کاربر در صورت تغییر مشخصات حساب کاربری",
            Group = "حساب کاربری", DataType = TableEnums.DataType.Bool)]
        LogoutByAccountChange = 25,

        #endregion safe user

        #region safe log

        // نادیده گرفتن رویدادهای مربوط به حساب های کاربری هنگام لاگ برداری  IgnoreAccountLog
        [ResourceEnumField(FaName = "نادیده گرفتن رویدادهای مربوط به حساب های کاربری هنگام لاگ برداری",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Bool)]
        IgnoreAccountLog = 15,

        // نادیده گرفتن لاگین و لاگ اوت هنگام لاگ برداری IgnoreLoginLog
        [ResourceEnumField(FaName = "نادیده گرفتن لاگین و لاگ اوت هنگام لاگ برداری",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Bool)]
        IgnoreLoginLog = 16,
        // چک کردن و اطلاع رسانی فضای استفاده شده برای لاگ برداری  ShouldCheckLogCapacity
        [ResourceEnumField(FaName = "چک کردن و اطلاع رسانی فضای استفاده شده برای لاگ برداری",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Bool)]
        ShouldCheckLogCapacity = 27,
        // فضای در نظر گرفته شده برای لاگ برداری (مگابایت) LogCapacityMB
        [ResourceEnumField(FaName = "فضای در نظر گرفته شده برای لاگ برداری (مگابایت)",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Int)]
        LogCapacityMB = 28,
        // چک کردن و اطلاع رسانی خطاهای رخ داده در حین لاگ برداری ShouldCheckLogException
        [ResourceEnumField(FaName = "چک کردن و اطلاع رسانی خطاهای رخ داده در حین لاگ برداری",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Bool)]
        ShouldCheckLogException = 29,

        //  نمایش سابقه لاگین های یک حساب کاربری به محض ورود به سیستم ShowLoginHistoryAfterLogin
        [ResourceEnumField(FaName = "نمایش سابقه لاگین های یک حساب کاربری به محض ورود به سیستم",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Bool)]
        ShowLoginHistoryAfterLogin = 37,

        // بازه زمانی مورد نظر برای نمایش سابقه لاگین ها (ماه)  LoginHistoryMonths
        [ResourceEnumField(FaName = "بازه زمانی مورد نظر برای نمایش سابقه لاگین ها (ماه)",
            Group = "لاگ سیستم", DataType = TableEnums.DataType.Int)]
        LoginHistoryMonths = 38,
        #endregion safe log

        #region safe sso

        //  فعالسازی امکان ورود از طریق سامانه sso EnableSSO
        [ResourceEnumField(FaName = "فعالسازی امکان ورود از طریق سامانه sso",
            Group = "SSO", DataType = TableEnums.DataType.Bool)]
        EnableSSO = 30,
        // نام مشتری Client
        [ResourceEnumField(FaName = "نام مشتری",
            Group = "SSO", DataType = TableEnums.DataType.String)]
        Client = 31,

        #endregion safe sso

        #region upload and download file

        // حجم مجاز فایل برای آپلود فایل تراز  ValidBalanceSheetFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود فایل تراز (مگابایت)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidBalanceSheetFileSize = 19,

        // حجم مجاز فایل برای آپلود داده های جدول محاسبات  ValidDynamicDataFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود داده های جدول محاسبات (مگابایت) ",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidDynamicDataFileSize = 20,

        // حجم مجاز فایل برای آپلود لوگو  ValidLogoFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود لوگو (مگابایت)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidLogoFileSize = 21,

        //  حجم مجاز فایل برای آپلود فایل پشتیبان  ValidBackupFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود فایل پشتیبان (مگابایت)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidBackupFileSize = 22,

        //  حجم مجاز فایل برای آپلود فایل قالب جدول  ValidTableTemplateFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود فایل قالب جدول (مگابایت)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidTableTemplateFileSize = 24,

        //  حجم مجاز فایل برای آپلود فایل در سایر بخش های برنامه  ValidGeneralFileSize
        [ResourceEnumField(FaName = "حجم مجاز فایل برای آپلود فایل در سایر بخش های برنامه (مگابایت)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        ValidGeneralFileSize = 23,

        //  فعالسازی محدودیت آپلود فایل  EnableFileUploadBlocking
        [ResourceEnumField(FaName = "فعالسازی محدودیت آپلود فایل ",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Bool)]
        EnableFileUploadBlocking = 33,

        // حداقل فاصله زمانی بین آپلود فایل ها (ثانیه)  UploadTimeSpanSeconds
        [ResourceEnumField(FaName = "حداقل فاصله زمانی بین آپلود فایل ها (ثانیه)",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Int)]
        UploadTimeSpanSeconds = 34,

        // فعالسازی چک شدن نام فایل ها در هنگام آپلود  ShouldCheckFileName
        [ResourceEnumField(FaName = "فعالسازی چک شدن نام فایل ها در هنگام آپلود",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Bool)]
        ShouldCheckFileName = 35,
        // حذف فایلها بعد از اولین دانلود DeleteFileAfterDownload
        [ResourceEnumField(FaName = "حذف فایلها بعد از اولین دانلود",
            Group = "آپلود و دانلود فایل", DataType = TableEnums.DataType.Bool)]
        DeleteFileAfterDownload = 13,

        #endregion upload and download file

        /// <summary>
        /// Declared after the regions, this String setting in the SSO group takes 101, one above
        /// ForIsIran at 100 and the highest value in the enum.
        /// </summary>
        [ResourceEnumField(FaName = "آدرس پورتال Domino Web Insight",
            Group = "SSO", DataType = TableEnums.DataType.String)]
        DominoWebInsightPortalUrl = 101,
        /// <summary>
        /// ExternalClient shares 31 with Client but carries its own attribute, so a reflection
        /// lookup by field name gives a separate label for each name, while converting 31 back to a
        /// name may yield either one.
        /// </summary>
        [ResourceEnumField(FaName = "مشتری خارجی",
            Group = "SSO", DataType = TableEnums.DataType.String)]
        ExternalClient = Client
    }

    /// <summary>
    /// Byte-backed with Ascending at 0, so the default is Ascending; ASC is another name for 0.
    /// </summary>
    public enum SortDirection : byte
    {
        Ascending = 0,
        Descending = 1,
        ASC = Ascending
    }

    /// <summary>
    /// Only two values exist, 0 (Disabled, with Color.Red) and 1 (Active, with Color.Green); every
    /// other member folds a status word onto one of them. For example Draft, Hidden and Deleted are
    /// 0, while Temporary, NotSet and New are 1, so a stored Draft reads back as 0, the same number
    /// as Disabled.
    /// </summary>
    [ResourceEnum(ArrayName = "stateTypes")]
    public enum StateType
    {
        [ResourceEnumField(FaName = "غیر فعال", Color = Color.Red)]
        Disabled = 0,

        [ResourceEnumField(FaName = " فعال", Color = Color.Green)]
        Active = 1,
        Approved = Active,
        CommonRow = Active,
        Complete = Active,
        Completed = Active,
        Definite = Active,
        Disable = Disabled,
        Draft = Disabled,
        EditedConfirmedRow = Disabled,
        Enable = Active,
        Enabled = Active,
        Finalized = Active,
        Hidden = Disabled,
        InActive = Disabled,
        Inactive = Disabled,
        Initial = Disabled,
        LackOfCompleteLastLevel = Disabled,
        Modified = Active,
        New = Active,
        Normal = Active,
        NotSet = Active,
        OpenedAndActive = Active,
        Passive = Disabled,
        Posted = Active,
        Primary = Active,
        Temporary = Active,
        Deleted = Disabled
    }

    /// <summary>
    /// Values run 1 to 4 with no zero member, so an unset field matches no name.
    /// </summary>
    public enum Subject
    {
        Table = 1,
        AddButton = 2,
        DeleteButton = 3,
        EditButton = 4,
    }

    /// <summary>
    /// Four workflow values run 0 to 3, each labelled. Draft, Current and SubmitWip equal
    /// NotSubmitted (0), Received equals Submitted (1) and Reviewed equals Confirmed (2); Rejected
    /// (3) has no alias.
    /// </summary>
    [ResourceEnum(ArrayName = "submitState")]
    public enum SubmitState
    {
        [ResourceEnumField(FaName = "ارسال نشده")]
        NotSubmitted = 0,
        [ResourceEnumField(FaName = "در انتظار تایید")]
        Submitted = 1,
        [ResourceEnumField(FaName = "تایید شده")]
        Confirmed = 2,
        [ResourceEnumField(FaName = "برگشت شده")]
        Rejected = 3,
        Current = NotSubmitted,
        Draft = NotSubmitted,
        Received = Submitted,
        Reviewed = Confirmed,
        SubmitWip = NotSubmitted
    }

    /// <summary>
    /// GroupPeriod equals Period (1), so the two names store the same number.
    /// </summary>
    public enum TableName
    {
        Unknown = 0,
        Period = 1,
        GroupPeriod = Period
    }

    /// <summary>
    /// For FullIfrs and CbiIras, Name and FaName hold the same text; Unknown at 0 is the default
    /// and carries only a dash label.
    /// </summary>
    [ResourceEnum(ArrayName = "taxonomy")]
    public enum Taxonomy
    {
        [ResourceEnumField(FaName = "-")]
        Unknown = 0,
        [ResourceEnumField(Name = "full-ifrs", FaName = "full-ifrs")]
        FullIfrs = 1,
        [ResourceEnumField(Name = "cbi-iras", FaName = "cbi-iras")]
        CbiIras = 2
    }



    /// <summary>
    /// Primary table kinds run 1 to 10, 13 to 26 and 28 to 34, each labelled. BalanceSheet,
    /// CashFlowStatement and ProfitAndLossStatement are unlabelled aliases of FinanceStatement (1),
    /// so 11, 12 and 27 have no member and all three statement names store 1 and share its label.
    /// </summary>
    [ResourceEnum(ArrayName = "templateTableTypes")]
    public enum TemplateTableType
    {
        [ResourceEnumField(FaName = "صورت مالی")]
        FinanceStatement = 1,
        [ResourceEnumField(FaName = "یادداشت همراه")]
        Note = 2,
        [ResourceEnumField(FaName = "حساب های متقابل")]
        BilateralAccounts = 3,
        [ResourceEnumField(FaName = "محاسبات")]
        TotalCost = 4,
        [ResourceEnumField(FaName = "گزارش ماتریسی")]
        MatrixReport = 5,
        [ResourceEnumField(FaName = "جدول گردش دارایی ها")]
        AssetMovementSchedule = 6,
        [ResourceEnumField(FaName = "BPC")]
        BPC = 7,
        [ResourceEnumField(FaName = "BPC بر اساس تناوب")]
        BPCByFreqWithoutBid = 8,
        [ResourceEnumField(FaName = "واحد تجاری")]
        BU = 9,
        [ResourceEnumField(FaName = "مانده")]
        Balance = 10,
        BalanceSheet = FinanceStatement,
        CashFlowStatement = FinanceStatement,
        [ResourceEnumField(FaName = "ستون جمع سفارشی")]
        CustomSumColumn = 13,
        [ResourceEnumField(FaName = "سفارشی")]
        Custome = 14,
        [ResourceEnumField(FaName = "توزیع")]
        Distribution = 15,
        [ResourceEnumField(FaName = "جدول دو بعدی با محور افقی")]
        DoubleEntryTableOnHorizontalAxis = 16,
        [ResourceEnumField(FaName = "جدول دو بعدی با محور عمودی")]
        DoubleEntryTableOnVerticalAxis = 17,
        [ResourceEnumField(FaName = "ناحیه قالب پویا")]
        DynamicTemplateArea = 18,
        [ResourceEnumField(FaName = "گردش")]
        Flow = 19,
        [ResourceEnumField(FaName = "جدول آزاد")]
        FreeTable = 20,
        [ResourceEnumField(FaName = "درآمد")]
        Income = 21,
        [ResourceEnumField(FaName = "اجاره")]
        Lease = 22,
        [ResourceEnumField(FaName = "مدیریتی")]
        Management = 23,
        [ResourceEnumField(FaName = "جدول اصلی")]
        MasterTable = 24,
        [ResourceEnumField(FaName = "عادی")]
        Normal = 25,
        [ResourceEnumField(FaName = "PA")]
        PA = 26,
        ProfitAndLossStatement = FinanceStatement,
        [ResourceEnumField(FaName = "گزارش")]
        Report = 28,
        [ResourceEnumField(FaName = "فیلد ساختار گزارش")]
        ReportSchemaField = 29,
        [ResourceEnumField(FaName = "بخش")]
        Section = 30,
        [ResourceEnumField(FaName = "نوع جدول 5")]
        TableType5 = 31,
        [ResourceEnumField(FaName = "جدول با سرستون")]
        TableWithHeader = 32,
        [ResourceEnumField(FaName = "ساختار درختی")]
        TreeStructure = 33,
        [ResourceEnumField(FaName = "عمودی")]
        Vertical = 34
    }

    /// <summary>
    /// Values run 1 to 5; Mapping equals MappingEnabled (5).
    /// </summary>
    public enum TokenPart
    {
        User = 1,
        Company = 2,
        Period = 3,
        Permissions = 4,
        MappingEnabled = 5,
        Mapping = MappingEnabled
    }

    public enum Topic
    {
        Client = 1,
        Server = 2,
    }

    /// <summary>
    /// Starts at 0, so the default is Indeterminate, the same number as NotAnswered; Accepted and
    /// Rejected equal Accept (1) and Reject (2).
    /// </summary>
    public enum TreeChangeAcceptance
    {
        Indeterminate = 0,
        Accept = 1,
        Reject = 2,
        Accepted = Accept,
        NotAnswered = Indeterminate,
        Rejected = Reject
    }

    /// <summary>
    /// Primary checks are 1 to 3, 7 to 15 and RandomCodeGeneratorForTree at 24, so 4 to 6 and 16 to
    /// 23 have no member. Connection, MappingState and IsMappingEnabled all equal 7, and
    /// UniqueNodeCodes equals AliasCodeUniqueness (9).
    /// </summary>
    public enum TreeCheckType
    {
        NodeIsParent = 1,
        WhoExpandedTree = 2,
        TreeHasMapping = 3,

        IsMappingEnabled = 7,

        NodeExistenceInPeriod = 8,
        AliasCodeUniqueness = 9,
        IsCashFlowNodeEditable = 10,
        WhoGetsEffectedFromCashFlowChange = 11,
        TreesNotFullyMapped = 12,
        TreesHaveChildren = 13,
        TreeVersionsConflict = 14,
        ConsolidationNodeBind = 15,
        CheckCashFlowChangesForPeriod = IsCashFlowNodeEditable,
        CheckForNotExistedNodesInPeriod = NodeExistenceInPeriod,
        Connection = IsMappingEnabled,
        GetIncompleteTrees = TreesNotFullyMapped,
        GetRelatedAccountTree = WhoGetsEffectedFromCashFlowChange,
        HasGroupTreeVersionChanged = TreeVersionsConflict,
        MappingState = IsMappingEnabled,
        NodeUsedInEducations = ConsolidationNodeBind,
        RandomCodeGeneratorForTree = 24,
        UniqueNodeCodes = AliasCodeUniqueness
    }

    /// <summary>
    /// Eight primary log kinds run 1 to 8, plus SynchronizationGroupIdChanged at 25. The aliases
    /// are grouped by value: NodeCreate and JsonContentChanged both equal NodeDelete (6), while
    /// CopyNode, MoveMultiple and ParentIdChanged equal NodeAdd (2), so a stored 6 cannot show
    /// which of those names was used.
    /// </summary>
    public enum TreeLogType
    {
        TreeAdd = 1,
        NodeAdd = 2,
        NodeTypeChange = 3,
        NodeAccountTypeChange = 4,
        NodeMove = 5,
        NodeDelete = 6,
        NodeNameChange = 7,
        NodeCodeChange = 8,
        AssignOperator = NodeMove,
        Code = NodeCodeChange,
        CopyNode = NodeAdd,
        CutNode = NodeMove,
        DeleteNode = NodeDelete,
        DeleteRole = NodeTypeChange,
        DescendentListChanged = NodeMove,
        DisconnectValues = NodeMove,
        JsonContentChanged = NodeDelete,
        MappingStateChanged = NodeCodeChange,
        MoveMultiple = NodeAdd,
        MoveOnFolder = NodeMove,
        MultipleNTC = NodeMove,
        New = TreeAdd,
        NodeCreate = NodeDelete,
        ParentIdChanged = NodeAdd,
        SynchronizationGroupIdChanged = 25,
        TreeChange = NodeAccountTypeChange,
        TreeCreate = TreeAdd,
        TreeValueChanged = NodeAccountTypeChange,
        ValueInfo = NodeNameChange
    }

    /// <summary>
    /// Only two values exist: 1 (Consolidated, also named Actual, ConsolidatedChanged and Normal)
    /// and 3 (AutoMultipleMove); 0 and 2 have no member.
    /// </summary>
    public enum TreeSettingType
    {
        Consolidated = 1,
        Actual = Consolidated,
        AutoMultipleMove = 3,
        ConsolidatedChanged = Consolidated,
        Normal = Consolidated
    }

    /// <summary>
    /// Primary tree kinds run from 0 (Mapping) to 116, and each of them is labelled. The unlabelled
    /// members are aliases, such as Coa, Leaf and MappingTree (all 0) or String and Sifasa (6,
    /// TextualTree). Numbers passed over by aliases, such as 10, 14 and 19, have no member.
    /// </summary>
    [ResourceEnum(ArrayName = "treeTypes")]
    public enum TreeType
    {
        [ResourceEnumField(FaName = "درختواره نگاشت")]
        Mapping = 0,
        [ResourceEnumField(FaName = "درختواره جریان وجوه نقد")]
        CashFlow = 1,
        [ResourceEnumField(FaName = "درختواره تلفیقی مالی")]
        FiscalSubTree = 2,
        [ResourceEnumField(FaName = "درختواره تلفیقی عددی")]
        NumeralSubTree = 3,
        [ResourceEnumField(FaName = "درختواره فرمول دار مالی")]
        FiscalFormulaTree = 4,
        [ResourceEnumField(FaName = "درختواره فرمول دار عددی")]
        NumeralFormulaTree = 5,
        [ResourceEnumField(FaName = "درختواره متنی")]
        TextualTree = 6,
        [ResourceEnumField(FaName = "درختواره عددی")]
        NumeralTree = 7,
        [ResourceEnumField(FaName = "درختواره مالی")]
        FiscalTree = 8,
        [ResourceEnumField(FaName = "درختواره پذیرش")]
        Acceptance = 9,
        Account = Mapping,
        [ResourceEnumField(FaName = "درختواره کد حسابداری")]
        AccountingCode = 11,
        [ResourceEnumField(FaName = "درختواره واقعی")]
        Actuality = 12,
        [ResourceEnumField(FaName = "درختواره تعدیل")]
        Adjustment = 13,
        Asset = Mapping,
        [ResourceEnumField(FaName = "درختواره مانده")]
        Balance = 15,
        [ResourceEnumField(FaName = "درختواره گردش مانده")]
        BalanceFlow = 16,
        [ResourceEnumField(FaName = "درختواره گره تراز")]
        BalanceNode = 17,
        [ResourceEnumField(FaName = "درختواره گزارش تراز")]
        BalanceReport = 18,
        BalanceSheet = Mapping,
        [ResourceEnumField(FaName = "درختواره دارایی های ترازنامه")]
        BalanceSheetAssets = 20,
        [ResourceEnumField(FaName = "درختواره بدهی های ترازنامه")]
        BalanceSheetLiabilities = 21,
        BalanceSheetMapping = Mapping,
        BalanceSheetTree = Mapping,
        [ResourceEnumField(FaName = "درختواره دونقطه ای")]
        Bipoints = 24,
        [ResourceEnumField(FaName = "درختواره بودجه")]
        Budget = 25,
        [ResourceEnumField(FaName = "درختواره بودجه برند")]
        BudgetBrand = 26,
        CashFlowMapping = CashFlow,
        CashFlowTree = CashFlow,
        [ResourceEnumField(FaName = "درختواره کاتالوگ")]
        Catalogue = 29,
        [ResourceEnumField(FaName = "درختواره دسته بندی")]
        Category = 30,
        [ResourceEnumField(FaName = "درختواره مانده پایان دوره")]
        ClosingBalance = 31,
        Coa = Mapping,
        [ResourceEnumField(FaName = "درختواره محاسباتی")]
        Computational = 33,
        [ResourceEnumField(FaName = "درختواره محاسباتی بر اساس عناوین عددی")]
        ComputationalBasedOnNumericTitles = 34,
        [ResourceEnumField(FaName = "درختواره الحاقی")]
        Concatenated = 35,
        [ResourceEnumField(FaName = "درختواره تلفیقی")]
        Consolidated = 36,
        [ResourceEnumField(FaName = "درختواره تلفیق")]
        Consolidation = 37,
        [ResourceEnumField(FaName = "درختواره ارزی")]
        Currency = 38,
        [ResourceEnumField(FaName = "درختواره سفارشی")]
        Custom = 39,
        [ResourceEnumField(FaName = "درختواره نمای پیش فرض")]
        DefaultView = 40,
        [ResourceEnumField(FaName = "درختواره توصیفی")]
        Descriptive = 41,
        [ResourceEnumField(FaName = "درختواره رقمی")]
        Digit = 42,
        [ResourceEnumField(FaName = "درختواره انتخابی")]
        DropDown = 43,
        [ResourceEnumField(FaName = "درختواره چند انتخابی")]
        DropDownMulti = 44,
        [ResourceEnumField(FaName = "درختواره تسعیر")]
        Exchange = 45,
        [ResourceEnumField(FaName = "درختواره هزینه")]
        Expense = 46,
        FinalSumm = FiscalSubTree,
        Financial = FiscalTree,
        [ResourceEnumField(FaName = "درختواره گردش مالی بر اساس عنوان عددی")]
        FinancialFlowBasedOnNumericTitle = 49,
        FinancialStatementTree = Mapping,
        [ResourceEnumField(FaName = "درختواره گردش مالی")]
        FiscalFlow = 51,
        [ResourceEnumField(FaName = "درختواره تعهدی تخت")]
        FlatAccrual = 52,
        [ResourceEnumField(FaName = "درختواره آزاد")]
        FreeTree = 53,
        [ResourceEnumField(FaName = "درختواره بنیادی")]
        Fundamental = 54,
        [ResourceEnumField(FaName = "درختواره عمومی")]
        Generic = 55,
        [ResourceEnumField(FaName = "درختواره نمودار گروه")]
        GroupAChart = 56,
        [ResourceEnumField(FaName = "درختواره دارای نگاشت")]
        HasMapping = 57,
        [ResourceEnumField(FaName = "درختواره سلسله مراتبی")]
        Hierarchy = 58,
        InboundTree = Mapping,
        /// <summary>
        /// Incom refers to Income before Income is declared; C# resolves the reference anyway, so
        /// Incom is 61, not 60.
        /// </summary>
        Incom = Income,
        [ResourceEnumField(FaName = "درختواره درآمد")]
        Income = 61,
        [ResourceEnumField(FaName = "درختواره صورت مالی ایران")]
        IranFinancialStatement = 62,
        Leaf = Mapping,
        [ResourceEnumField(FaName = "درختواره مانده باقیمانده")]
        LeftBalance = 64,
        Liability = FiscalSubTree,
        [ResourceEnumField(FaName = "درختواره سامانه محلی")]
        LocalSystem = 66,
        [ResourceEnumField(FaName = "درختواره نامه")]
        Mail = 67,
        [ResourceEnumField(FaName = "درختواره اصلی")]
        Main = 68,
        [ResourceEnumField(FaName = "درختواره مانده یک طرفه حساب های اصلی")]
        MainAccountsOneSideBalance = 69,
        MainSumm = Mapping,
        MainTree = Main,
        MappingTree = Mapping,
        [ResourceEnumField(FaName = "درختواره پولی")]
        Money = 73,
        MultiDemSumm = TextualTree,
        [ResourceEnumField(FaName = "درختواره سود خالص")]
        NetIncome = 75,
        [ResourceEnumField(FaName = "درختواره عادی")]
        Normal = 76,
        NormalSumm = FiscalTree,
        [ResourceEnumField(FaName = "درختواره بدون نگاشت")]
        NotTreeHasMapping = 78,
        [ResourceEnumField(FaName = "درختواره اطلاعات پایه")]
        OfBaseInformation = 79,
        OperatingExpenses = Mapping,
        [ResourceEnumField(FaName = "درختواره ارز اصلی")]
        OrginialCurrency = 81,
        OutboundTree = CashFlow,
        [ResourceEnumField(FaName = "درختواره مالکیت")]
        Ownership = 83,
        [ResourceEnumField(FaName = "درختواره درصدی")]
        Percentage = 84,
        [ResourceEnumField(FaName = "درختواره تلفن")]
        Phone = 85,
        [ResourceEnumField(FaName = "درختواره برنامه ریزی شده")]
        Planned = 86,
        [ResourceEnumField(FaName = "درختواره سود")]
        Profit = 87,
        [ResourceEnumField(FaName = "درختواره سود و زیان")]
        ProfitAndLoss = 88,
        [ResourceEnumField(FaName = "درختواره پروژه")]
        Project = 89,
        [ResourceEnumField(FaName = "درختواره محاسباتی محض")]
        PureComputational = 90,
        [ResourceEnumField(FaName = "درختواره فرمولی محض")]
        PureFormula = 91,
        [ResourceEnumField(FaName = "درختواره گزارشگری")]
        Reporting = 92,
        [ResourceEnumField(FaName = "ریشه")]
        Root = 93,
        [ResourceEnumField(FaName = "درختواره کاربرگ")]
        Sheet = 94,
        Sifasa = TextualTree,
        [ResourceEnumField(FaName = "درختواره گروه ویژه")]
        SpecialGroup = 96,
        [ResourceEnumField(FaName = "درختواره استاندارد")]
        Standard = 97,
        [ResourceEnumField(FaName = "درختواره صورت")]
        Statement = 98,
        [ResourceEnumField(FaName = "درختواره آماری")]
        Statistical = 99,
        String = TextualTree,
        [ResourceEnumField(FaName = "درختواره فرعی")]
        Sub = 101,
        [ResourceEnumField(FaName = "درختواره تفصیلی")]
        Tafli = 102,
        [ResourceEnumField(FaName = "درختواره تیم")]
        Team = 103,
        [ResourceEnumField(FaName = "درختواره قالب")]
        Template = 104,
        [ResourceEnumField(FaName = "درختواره خزانه")]
        Treasury = 105,
        [ResourceEnumField(FaName = "درختواره تراز آزمایشی")]
        TrialBalance = 106,
        [ResourceEnumField(FaName = "درختواره تعهدی دلاری")]
        USDAccrual = 107,
        [ResourceEnumField(FaName = "درختواره تسعیر شده غیر تلفیقی")]
        UnConsolidatedTranslated = 108,
        [ResourceEnumField(FaName = "درختواره تعریف شده توسط کاربر")]
        UserDefined = 109,
        [ResourceEnumField(FaName = "درختواره متغیر")]
        Var = 110,
        [ResourceEnumField(FaName = "درختواره با حساب ها")]
        WithAccounts = 111,
        [ResourceEnumField(FaName = "درختواره با جزئیات")]
        WithDetails = 112,
        [ResourceEnumField(FaName = "درختواره با زیرمجموعه ها")]
        WithSubs = 113,
        [ResourceEnumField(FaName = "درختواره با انواع")]
        WithTypes = 114,
        [ResourceEnumField(FaName = "درختواره نتیجه عملکرد بر اساس عناوین قطعی")]
        WorkResultBasedOnDeterministicTitles = 115,
        [ResourceEnumField(FaName = "درختواره کاربرگ های محاسباتی")]
        Workings = 116
    }

    /// <summary>
    /// Values are 0 to 5 and 7, so 6 has no member; Logo is an alias of CompanyLogo (7), and None
    /// at 0 is the default.
    /// </summary>
    public enum UplaodLocation
    {
        None = 0,
        Bug = 1,
        Magazine = 2,
        DeveloperHelp = 3,
        UserHelp = 4,
        Page = 5,
        CompanyLogo = 7,
        Domino = None,
        Logo = CompanyLogo
    }

    /// <summary>
    /// MagazineMultiPagePdfOptions equals MagazinePdf (1) and MagazineSinglePagePdfOptions equals
    /// MagazinePdfPage (2); Unknown at 0 is the default.
    /// </summary>
    public enum UserSettingKey
    {
        Unknown = 0,
        MagazinePdf = 1,
        MagazinePdfPage = 2,
        MagazineMultiPagePdfOptions = MagazinePdf,
        MagazineSinglePagePdfOptions = MagazinePdfPage
    }

    /// <summary>
    /// Three display modes run 1 to 3. Normal and Plus equal NoModify; Opposite, Reversed and
    /// ReversalNegatives equal Negate; AddNegativeMark equals Minus. There is no zero member, so
    /// default(ValueDisplay) matches no name.
    /// </summary>
    public enum ValueDisplay
    {
        NoModify = 1,
        Negate = 2,
        Minus = 3,
        AddNegativeMark = Minus,
        Normal = NoModify,
        Opposite = Negate,
        Plus = NoModify,
        ReversalNegatives = Negate,
        Reversed = Negate
    }

    /// <summary>
    /// Three balance sources run 1 to 3, each labelled. Default, Amount, Company,
    /// CompanyOrConsolidated and TrialBalance all equal FinalValue (1), OriginalValue equals
    /// BaseValue (2), and AdjustmentValue (3) has no alias.
    /// </summary>
    [ResourceEnum(ArrayName = "valueSources")]
    public enum ValueSource
    {
        [ResourceEnumField(FaName = "مانده بعد از سند")]
        FinalValue = 1,
        [ResourceEnumField(FaName = "مانده قبل از سند")]
        BaseValue = 2,
        [ResourceEnumField(FaName = "مانده سند")]
        AdjustmentValue = 3,
        Amount = FinalValue,
        Company = FinalValue,
        CompanyOrConsolidated = FinalValue,
        Default = FinalValue,
        OriginalValue = BaseValue,
        TrialBalance = FinalValue
    }

    /// <summary>
    /// Only 0 (Final) and 1 (Initial) exist; Calculated, Default, Dynamic, None and Normal are 0
    /// and Previous is 1, so the default value is Final.
    /// </summary>
    public enum ValueState
    {
        Final = 0,
        Initial = 1,
        Calculated = Final,
        Default = Final,
        Dynamic = Final,
        None = Final,
        Normal = Final,
        Previous = Initial
    }

    /// <summary>
    /// Because this enum is named ValueType, an unqualified ValueType inside
    /// Domino.CommonResource.Enums means this enum rather than System.ValueType, since types in the
    /// enclosing namespace win over the using System directive. Primary kinds are 0 to 4, 6 to 9
    /// and 14 to 16; 5 and 10 to 13 have no member, because the aliases declared at those places,
    /// such as Currency and Int, take earlier values.
    /// </summary>
    [ResourceEnum(ArrayName = "valueTypes")]
    public enum ValueType
    {
        [ResourceEnumField(FaName = "مالی")]
        Fiscal = 0,
        [ResourceEnumField(FaName = "عددی")]
        Numeral = 1,
        [ResourceEnumField(FaName = "غیر عددی")]
        NonNumeral = 2,
        [ResourceEnumField(FaName = "منطقی")]
        Boolean = 3,
        [ResourceEnumField(FaName = "مبلغ تغییر")]
        ChangeAmount = 4,
        Currency = Fiscal,
        [ResourceEnumField(FaName = "اعشاری")]
        Decimal = 6,
        [ResourceEnumField(FaName = "فیلد قطعی")]
        DeterministicField = 7,
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 8,
        [ResourceEnumField(FaName = "عدد مستقل")]
        IndependentNumber = 9,
        Int = Numeral,
        Number = Numeral,
        NumbericText = Decimal,
        Numeric = Numeral,
        [ResourceEnumField(FaName = "عنوان عددی")]
        NumericTitle = 14,
        [ResourceEnumField(FaName = "درصد")]
        Percent = 15,
        [ResourceEnumField(FaName = "مبلغ وضعیت")]
        StatuesAmount = 16,
        Text = NonNumeral
    }

    /// <summary>
    /// Byte-backed; primary values are 0 to 5 and 12 to 14, and the other names are aliases; for
    /// example TrialBalance and TrialColumnDetail equal TrialDetail (4). Normal at 0 is the
    /// default.
    /// </summary>
    public enum WorksheetExcelType : byte
    {
        Normal = 0,
        Complex = 1,
        TrialColumn = 2,
        TotalColumn = 3,
        TrialDetail = 4,
        TrialNodeMappings = 5,
        ComplexWorksheetReport = Complex,
        GroupingAffairsTrialBalance = TrialNodeMappings,
        TrialBalance = TrialDetail,
        TrialColumnDetail = TrialDetail,
        TrialColumnDetailSubComp = TrialNodeMappings,
        WorkingSheetReport = TrialColumn,
        WorkingSheet_BalanceOnCard = 12,
        WorkingSheet_Columns_Report = 13,
        WorkingSheet_Subsidiary = 14,
        Worksheet = Normal,
        WorksheetGroupTotal = TotalColumn,
        WorksheetReport = Normal,
        WorksheetSubComp = Complex
    }

    /// <summary>
    /// Byte-backed with levels 0 to 3; CONSOLIDATED equals FirstLevel (1), CONSISTENCY equals
    /// SecondLevel (2) and WorksheetTrialBalance equals ThirdLevel (3).
    /// </summary>
    public enum WorksheetTrialInfoType : byte
    {
        None = 0,
        FirstLevel = 1,
        SecondLevel = 2,
        ThirdLevel = 3,
        CONSISTENCY = SecondLevel,
        CONSOLIDATED = FirstLevel,
        WorksheetTrialBalance = ThirdLevel
    }

    /// <summary>
    /// Normal equals TreeView (1), so the default value 0 is List, not Normal.
    /// </summary>
    public enum WorksheetView
    {
        List = 0,
        TreeView = 1,
        Normal = TreeView
    }

    /// <summary>
    /// Unlabelled kinds run 0 to 5 with no aliases; Unknown at 0 is the default.
    /// </summary>
    public enum XbrlDataType
    {
        Unknown = 0,
        Monetary = 1,
        PerShare = 2,
        String = 3,
        TextBlock = 4,
        Other = 5
    }

    /// <summary>
    /// Three labelled values run 0 to 2; Unknown at 0 is the default and shows a dash.
    /// </summary>
    [ResourceEnum(ArrayName = "xbrlPeriodType")]
    public enum XbrlPeriodType
    {
        [ResourceEnumField(FaName = "-")]
        Unknown = 0,
        [ResourceEnumField(FaName = "بازه زمانی")]
        Duration = 1,
        [ResourceEnumField(FaName = "تاریخ")]
        Instant = 2,
    }

    /// <summary>
    /// Byte-backed with only 1 and 2: ZeroAsBlank equals Zero (1) and ShowDash equals Dash (2).
    /// default(ZeroDisplay) is 0, which matches neither.
    /// </summary>
    public enum ZeroDisplay : byte
    {
        Zero = 1,
        Dash = 2,
        ShowDash = Dash,
        ZeroAsBlank = Zero
    }
}

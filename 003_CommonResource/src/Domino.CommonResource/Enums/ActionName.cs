/*
 * Named operations of the system; each attributed member carries a Persian FaName label, a Group
 * label for its feature area, and optional AccountFilter and Hidden flags. Values are explicit and
 * are not declared in numeric order. C# silently accepts duplicate values, so a new member needs
 * an unused number, or it becomes an alias. Every unattributed member is already such an alias,
 * and Enum.ToString on a shared value may return either name.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    /// <summary>
    /// The ResourceEnum attribute gives this enum the resource array name actionNames.
    /// </summary>
    [ResourceEnum(ArrayName = "actionNames")]
    public enum ActionName
    {
        /// <summary>
        /// Zero is the value of an uninitialized ActionName; Empty aliases it.
        /// </summary>
        [ResourceEnumField(FaName = "نامشخص", Group = "عمومی")]
        NoName = 0,
        [ResourceEnumField(FaName = "مشاهده رکوردها", Group = "عمومی")]
        FilterBy = 1,
        /// <summary>
        /// Within the general group, only Post, Put and PutStateType set AccountFilter; the other
        /// members leave it out.
        /// </summary>
        [ResourceEnumField(FaName = "ثبت رکورد جدید", Group = "عمومی", AccountFilter = true)]
        Post = 2,
        [ResourceEnumField(FaName = "ویرایش", Group = "عمومی", AccountFilter = true)]
        Put = 3,
        [ResourceEnumField(FaName = "حذف", Group = "عمومی")]
        Delete = 4,
        [ResourceEnumField(FaName = "فعال/غیرفعال کردن", Group = "عمومی", AccountFilter = true)]
        PutStateType = 8,
        [ResourceEnumField(FaName = "تغییر اولویت رکوردها", Group = "عمومی")]
        PutPriority = 10,
        /// <summary>
        /// Copy uses 64 while its neighbours use 10 and 15, so Enum.GetValues, which sorts by
        /// value, lists members in a different order from the one declared.
        /// </summary>
        [ResourceEnumField(FaName = "کپی رکورد", Group = "عمومی")]
        Copy = 64,
        [ResourceEnumField(FaName = "مشاهده رکوردهای داخلی", Group = "عمومی")]
        DataFilterBy = 15,
        [ResourceEnumField(FaName = "آپلود فایل", Group = "عمومی")]
        ImportFile = 125,
        [ResourceEnumField(FaName = "حذف فایل", Group = "عمومی")]
        DeleteFile = 126,
        [ResourceEnumField(FaName = "بایگانی/لغو بایگانی", Group = "عمومی")]
        Archive = 66,
        [ResourceEnumField(FaName = "دریافت خروجی اکسل", Group = "عمومی")]
        GetExcel = 127,
        [ResourceEnumField(FaName = "دریافت خروجی پی دی اف", Group = "عمومی")]
        Pdf = 101,
        [ResourceEnumField(FaName = "مشاهده پیش نمایش گزارش خروجی", Group = "عمومی")]
        GetReportPreview = 128,
        [ResourceEnumField(FaName = "دریافت گزارش خروجی", Group = "عمومی")]
        GetReport = 129,
        [ResourceEnumField(FaName = "قفل/باز کردن رکورد برای ویرایش", Group = "عمومی")]
        PutLock = 135,
        [ResourceEnumField(FaName = "باز کردن رکورد قفل شده", Group = "عمومی")]
        AdminUnlock = 136,

        // users
        [ResourceEnumField(FaName = "تغییر رمز توسط مدیر", Group = "کاربران", AccountFilter = true)]
        AdminResetPassword = 59,
        [ResourceEnumField(FaName = "تغییر رمز توسط کاربر", Group = "کاربران", AccountFilter = true)]
        UserResetPassword = 60,
        [ResourceEnumField(FaName = "ویرایش پروفایل", Group = "کاربران", AccountFilter = true)]
        PutProfile = 61,
        /// <summary>
        /// GetAccess is the only users-group member that leaves AccountFilter unset; all the others
        /// set it to true.
        /// </summary>
        [ResourceEnumField(FaName = "مشاهده دسترسی های کاربر", Group = "کاربران")]
        GetAccess = 97,
        [ResourceEnumField(FaName = "ویرایش دسترسی های کاربر", Group = "کاربران", AccountFilter = true)]
        PostAccess = 98,
        /// <summary>
        /// ActiveUser aliases this value (114).
        /// </summary>
        [ResourceEnumField(FaName = "فعالسازی حساب کاربری", Group = "کاربران", AccountFilter = true)]
        Unlock = 114,
        // Period
        [ResourceEnumField(FaName = "تغییر وضعیت تایید", Group = "دوره مالی")]
        PutSubmit = 29,
        /// <summary>
        /// The period members (29, 31 and 32) set no AccountFilter flag.
        /// </summary>
        [ResourceEnumField(FaName = "ویرایش دوره های مقایسه ای", Group = "دوره مالی")]
        PutComparatives = 31,
        [ResourceEnumField(FaName = "باز کردن /بستن دوره مالی", Group = "دوره مالی")]
        PutClosed = 32,

        // Data Entry
        [ResourceEnumField(FaName = "مقداردهی فرم", Group = "اطلاعات شرکت ها")]
        DataPost = 124,
        /// <summary>
        /// DataPost at 124 and DataPut and DataDelete at 132 and 133 share one Group label; the
        /// numbers in a group need not be contiguous.
        /// </summary>
        [ResourceEnumField(FaName = "ویرایش مقادیر فرم", Group = "اطلاعات شرکت ها")]
        DataPut = 132,
        [ResourceEnumField(FaName = "حذف مقادیر فرم", Group = "اطلاعات شرکت ها")]
        DataDelete = 133,

        // Trees
        [ResourceEnumField(FaName = "تبدیل برگ/شاخه", Group = "درختواره ها")]
        PutNodeType = 41,
        /// <summary>
        /// The tree members span 41 to 122 under one Group label; the Group, not the number, is
        /// what ties them together.
        /// </summary>
        [ResourceEnumField(FaName = "مشاهده درخت مرجع", Group = "درختواره ها")]
        DiffTrees = 112,
        [ResourceEnumField(FaName = "همگام سازی تغییرات درختواره", Group = "درختواره ها")]
        SyncTrees = 113,
        [ResourceEnumField(FaName = "ویرایش تنظیمات درختواره", Group = "درختواره ها")]
        PutTreeSetting = 120,
        [ResourceEnumField(FaName = "بازگردانی شاخه های مشمول تلفیق به تنظیمات اولیه", Group = "درختواره ها")]
        ResetConsolidationBranch = 121,
        [ResourceEnumField(FaName = "کپی یا کات گره های درختواره", Group = "درختواره ها")]
        Paste = 122,

        // Mapping
        [ResourceEnumField(FaName = "اعمال /لغو اثر", Group = "نگاشت")]
        ChangeMappingResult = 40,
        /// <summary>
        /// PostMapping and DeleteMapping take the adjacent values 87 and 88, and the
        /// substitute-node trio takes 117 to 119.
        /// </summary>
        [ResourceEnumField(FaName = "نگاشت", Group = "نگاشت")]
        PostMapping = 87,
        [ResourceEnumField(FaName = "لغو نگاشت", Group = "نگاشت")]
        DeleteMapping = 88,
        [ResourceEnumField(FaName = "نگاشت خودکار", Group = "نگاشت")]
        AutoPostMapping = 116,
        [ResourceEnumField(FaName = "ایجاد حساب مقابل", Group = "نگاشت")]
        PostSubstituteNode = 117,
        [ResourceEnumField(FaName = "ویرایش حساب مقابل", Group = "نگاشت")]
        PutSubstituteNode = 118,
        [ResourceEnumField(FaName = "حذف حساب مقابل", Group = "نگاشت")]
        DeleteSubstituteNode = 119,

        //Adjusting entry standard
        [ResourceEnumField(FaName = "اجرای الگوهای نگاشت", Group = "الگوی نگاشت")]
        Apply = 110,
        /// <summary>
        /// Apply (110) and Rollback (111) share a Group label that is distinct from the mapping
        /// group above.
        /// </summary>
        [ResourceEnumField(FaName = "بازگردانی الگوهای نگاشت", Group = "الگوی نگاشت")]
        Rollback = 111,

        //Financial Document
        [ResourceEnumField(FaName = "تایید/عدم تایید", Group = "اسناد اصلاحی و طبقه بندی")]
        PutConfirmationType = 9,

        //Acquired Entities
        [ResourceEnumField(FaName = "تعیین درصد مالکیت", Group = "شرکت های مشمول تلفیق")]
        PutOwnership = 54,

        //Calculation Routine
        [ResourceEnumField(FaName = "حذف محتوای جدول", Group = "محاسبات")]
        RemoveData = 104,
        /// <summary>
        /// RemoveData, RemoveCalculation and ApplyCalculation (104, 107 and 108) form the
        /// calculation group.
        /// </summary>
        [ResourceEnumField(FaName = "حذف اثر اجرای روال های محاسبه", Group = "محاسبات")]
        RemoveCalculation = 107,
        [ResourceEnumField(FaName = "اجرای روال های محاسبه", Group = "محاسبات")]
        ApplyCalculation = 108,

        //GridEditor
        [ResourceEnumField(FaName = "مشاهده محتوای قالب جدول", Group = "قالب جدول")]
        GetExcelData = 56,
        /// <summary>
        /// The grid-editor members take values from 56 to 131 within one Group.
        /// </summary>
        [ResourceEnumField(FaName = "ذخیره تغییرات در گزارش ساز", Group = "قالب جدول")]
        SaveExcelData = 57,
        [ResourceEnumField(FaName = "مشاهده پیش نمایش قالب جدول", Group = "قالب جدول")]
        Preview = 58,
        [ResourceEnumField(FaName = "دریافت فایل پشتیبان از قالب های جدول", Group = "قالب جدول")]
        Export = 93,
        [ResourceEnumField(FaName = "مشاهده مقادیر سفارشی اطلاعات در گزارش ساز", Group = "قالب جدول")]
        GetCustomReportInfo = 130,
        [ResourceEnumField(FaName = "ویرایش مقادیر سفارشی اطلاعات در گزارش ساز", Group = "قالب جدول")]
        SetCustomReportInfo = 131,

        //Magazine
        [ResourceEnumField(FaName = "حذف پی دی اف ذخیره شده مجله", Group = "مجله")]
        DeleteSavedMagazine = 70,
        /// <summary>
        /// The magazine members use 70, 84, 85 and 123.
        /// </summary>
        [ResourceEnumField(FaName = "مشاهده محتوای مجله", Group = "مجله")]
        GetPages = 84,
        [ResourceEnumField(FaName = "ذخیره محتوای مجله", Group = "مجله")]
        SavePages = 85,
        [ResourceEnumField(FaName = "ذخیره یا دریافت پی دی اف مجله", Group = "مجله")]
        MagazinePdf = 123,

        /// <summary>
        /// Run at 1001 opens the range above 1000 that the catch-all group further down also uses;
        /// Run has its own Group label.
        /// </summary>
        [ResourceEnumField(FaName = "اجرای ارتباط", Group = "مدیریت ارتباط")]
        Run = 1001,

        // Users
        [ResourceEnumField(FaName = "ورود", Group = "کاربران", Hidden = true, AccountFilter = true)]
        GetToken = 51,
        /// <summary>
        /// GetNewToken shares GetToken's FaName and Hidden flag, but it sets no Group and sets
        /// AccountFilter to false, whereas GetToken sets it to true.
        /// </summary>
        [ResourceEnumField(FaName = "ورود", Hidden = true, AccountFilter = false)]
        GetNewToken = 134,
        /// <summary>
        /// ChangePassword aliases ForceChangePassword (52).
        /// </summary>
        [ResourceEnumField(FaName = "ورود پس از تغییر رمز", Group = "کاربران", Hidden = true, AccountFilter = true)]
        ForceChangePassword = 52,
        [ResourceEnumField(FaName = "خروج", Group = "کاربران", Hidden = true, AccountFilter = true)]
        LogOff = 53,
        /// <summary>
        /// InvalidToken and SessionInvalidation both alias TokenIsExpired (55), so all three names
        /// are one value.
        /// </summary>
        [ResourceEnumField(FaName = "منقضی شدن توکن", Group = "کاربران", Hidden = true, AccountFilter = true)]
        TokenIsExpired = 55,
        /// <summary>
        /// Like GetNewToken, SendOTP has no Group; Login_Authenticate aliases it (62).
        /// </summary>
        [ResourceEnumField(FaName = "ارسال رمز یکبار مصرف", AccountFilter = false)]
        SendOTP = 62,
        /// <summary>
        /// GetExceptionAndCapacityReport and GetApiReport alias this warning and the next one (137
        /// and 138).
        /// </summary>
        [ResourceEnumField(FaName = "ارسال هشدار ذخیره سازی لاگ", Group = "پیام های مدیریتی", AccountFilter = false)]
        SendLogCapacityWarning = 137,
        [ResourceEnumField(FaName = "ارسال خطای ذخیره سازی لاگ", Group = "پیام های مدیریتی", AccountFilter = false)]
        SendLogExceptionWarning = 138,
        /// <summary>
        /// The system-settings pair sets AccountFilter to false, as do SendOTP, GetNewToken and the
        /// two administrative warnings.
        /// </summary>
        [ResourceEnumField(FaName = "مشاهده تنظیمات سامانه", Group = "تنظیمات سامانه", AccountFilter = false)]
        GetSystemSettings = 139,
        [ResourceEnumField(FaName = "ویرایش تنظیمات سامانه", Group = "تنظیمات سامانه", AccountFilter = false)]
        SetSystemSettings = 140,
        /// <summary>
        /// From here on, the unattributed members are aliases, and the attributed ones take values
        /// above 1000, all under one catch-all Group label.
        /// </summary>
        ActiveUser = Unlock,
        /// <summary>
        /// Add equals Post (2).
        /// </summary>
        Add = Post,
        /// <summary>
        /// BlockAccount takes 1004 and has no alias.
        /// </summary>
        [ResourceEnumField(FaName = "مسدود کردن حساب کاربری", Group = "سایر")]
        BlockAccount = 1004,
        ChangePassword = ForceChangePassword,
        /// <summary>
        /// Empty equals NoName (0).
        /// </summary>
        Empty = NoName,
        [ResourceEnumField(FaName = "مشاهده همه رکوردها", Group = "سایر")]
        GetAll = 1007,
        GetApiReport = SendLogExceptionWarning,
        [ResourceEnumField(FaName = "مشاهده گره های شرکت", Group = "سایر")]
        GetCompanyNodes = 1009,
        GetExceptionAndCapacityReport = SendLogCapacityWarning,
        [ResourceEnumField(FaName = "مشاهده مدیر", Group = "سایر")]
        GetManager = 1011,
        [ResourceEnumField(FaName = "مشاهده مدیر گره جاری", Group = "سایر")]
        GetManagerForCurrentNode = 1012,
        [ResourceEnumField(FaName = "مشاهده مدیران گره", Group = "سایر")]
        GetNodeManagers = 1013,
        [ResourceEnumField(FaName = "مشاهده همه کارکنان زیرمجموعه", Group = "سایر")]
        GetRecursiveEmployees = 1014,
        [ResourceEnumField(FaName = "مشاهده همه مدیران بالادست", Group = "سایر")]
        GetRecursiveManager = 1015,
        [ResourceEnumField(FaName = "مشاهده کارکنان زیرمجموعه مستقیم", Group = "سایر")]
        GetUnderlyingEmployees = 1016,
        InvalidToken = TokenIsExpired,
        [ResourceEnumField(FaName = "فهرست زبان ها", Group = "سایر")]
        ListOfCultures = 1018,
        /// <summary>
        /// Login and SystemLogin both equal GetToken (51).
        /// </summary>
        Login = GetToken,
        /// <summary>
        /// Login_Authenticate equals SendOTP (62), not GetToken.
        /// </summary>
        Login_Authenticate = SendOTP,
        [ResourceEnumField(FaName = "ورود یک مرحله ای", Group = "سایر")]
        OneStepLogin = 1021,
        /// <summary>
        /// Search, at 1022, is the highest value in the enum.
        /// </summary>
        [ResourceEnumField(FaName = "جستجو", Group = "سایر")]
        Search = 1022,
        SessionInvalidation = TokenIsExpired,
        SystemLogin = GetToken
   }
}

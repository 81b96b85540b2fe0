/*
 * Numeric status codes, most between 550 and 639, each with a ResourceEnumField whose FaName is
 * either a Persian message or empty. Unlike most enums here, the type has no ResourceEnum
 * attribute. Numbers are explicit and grouped by topic, with gaps between groups. The trailing
 * aliases give extra names to existing codes, so one number can have several names, and a name
 * lookup on a shared value may return any of them.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum CustomHttpStatusCodes
    {
        /// <summary>
        /// 503 is also the standard HTTP number for Service Unavailable, so a receiver that sees
        /// only the number cannot tell the two apart.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        RecordNotFound = 503,

        /// <summary>
        /// ForceRefresh (591) and NoEnabledPeriod (592) have empty labels. Their aliases are
        /// RefreshActivePeriodList and NoValidPeriodYet.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        ForceRefresh = 591,

        [ResourceEnumField(FaName = "")]
        NoEnabledPeriod = 592,


        // درخواست بدرستی تامین نشده
        // مثلا برای تولید رکورد و درخواست فیلدهای ضروری تکمیل نشده است
        // مثلا برای بارگزاری اطلاعات پایه نیاز به پیش تعیین شده گزارشی و غیره
        [ResourceEnumField(FaName = "")]
        InsufficientInformations = 600,

        // خطای تاییدیه بدلیل عدم هماهنگی
        [ResourceEnumField(FaName = "")]
        FingerPrintMismatch = 601,

        [ResourceEnumField(FaName = "")]
        LimitedCpuOrMemory = 602,



        // عدم مجوز دسترسی
        [ResourceEnumField(FaName = "")]
        Unauthorized = 550,

        /// <summary>
        /// Values 550 to 564 cover login and account states. Members whose FaName is empty provide
        /// no Persian message text of their own.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        UserDoesNotHavePermission = 551,

        // نام کاربری یا رمزعبور اشتباه
        [ResourceEnumField(FaName = "نام کاربری و یا رمز عبور صحیح نیست")]
        InvalidUserOrPassword = 552,

        // نیاز به تغییر اجباری رمز عبور
        [ResourceEnumField(FaName = "لطفا رمز عبور جدیدی را وارد کنید")]
        ForceResetPassword = 553,

        // حسابکاربری غیرفعال
        [ResourceEnumField(FaName = "حساب کاربری غیرفعال می باشد")]
        UserIsNotActive = 554,

        /// <summary>
        /// UserPermissionsHasChanged (555) has two aliases: SessionExpiredAccessChanged and
        /// USER_ROLE_OR_PERMISSION_UPDATED.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        UserPermissionsHasChanged = 555,

        [ResourceEnumField(FaName = "")]
        UserIsNotAllowedToCompany = 556,

        [ResourceEnumField(FaName = "حساب کاربری شما به دلیل ورود بیش از حد مجاز رمز اشتباه  مسدود شده است. برای فعالسازی مجدد آن به مدیر سیستم مراجعه کنید.")]
        UserIsLocked = 557,

        [ResourceEnumField(FaName = "رمز عبور شما منقضی شده است.لطفا رمز عبور جدیدی را وارد کنید")]
        PasswordExpired = 558,

        [ResourceEnumField(FaName = "")]
        CaptchaValueError = 559,

        [ResourceEnumField(FaName = "")]
        CaptchaTimeError = 560,

        /// <summary>
        /// 561 is also reached through UserHasNoAccessibleCompany and UserWithoutCompany.
        /// </summary>
        [ResourceEnumField(FaName = "این حساب کاربری مجوز ورود به هیچ یک از شرکتهای تعریف شده در سیستم را ندارد")]
        UserHasNoAccessInSystem = 561,

        /// <summary>
        /// 562 has the most aliases in this enum: ForceLogout, ReLogin and SessionExpired all equal
        /// it.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        UserNeedToLoginAgain = 562,

        [ResourceEnumField(FaName = "")]
        DifferentUserName = 563,

        [ResourceEnumField(FaName = "رمز یکبار مصرف شما منقضی شده است . لطفا رمز جدیدی دریافت نمایید")]
        OTPExpired = 564,

        // عدم مجوز دسترسی
        [ResourceEnumField(FaName = "")]
        CompanyIsNotActive = 571,

        [ResourceEnumField(FaName = "")]
        PeriodIsClosed = 572,

        [ResourceEnumField(FaName = "")]
        PeriodIsDisabled = 573,

        /// <summary>
        /// ResourceEnumField is applied here with no arguments, whereas neighbouring members pass
        /// an empty FaName. UserProfileChanged is its alias.
        /// </summary>
        [ResourceEnumField()]
        AccountInfoChanged = 574,

        /// <summary>
        /// Values 580 to 583 concern the central sign-on flow named in their labels.
        /// SSoUserUnauthorized is also named SSOAuthenticationFailed.
        /// </summary>
        [ResourceEnumField(FaName = "احرازهویت کاربر در سامانه متمرکز انجام نشد")]
        SSoUserUnauthorized = 580,

        [ResourceEnumField(FaName = "پاسخی از سامانه متمرکز (sso) دریافت نشد ")]
        SSoTicketIsEmpty = 581,

        [ResourceEnumField(FaName = "این حساب کاربری تنها مجاز به ورود از طریق سیستم متمرکز می باشد")]
        UserMustLoginWithSSO = 582,

        [ResourceEnumField(FaName = "نام کاربری مورد نظر قبلا در سامانه ثبت شده است ")]
        SSOUserNameIsAlreadyExist = 583,

        /// <summary>
        /// NoMappingStructure (610) is aliased twice, as MappingIsNotDone and MappingNotComplete.
        /// </summary>
        [ResourceEnumField(FaName = "")]
        NoMappingStructure = 610,

        [ResourceEnumField(FaName = "")]
        ConsolidationInProgress = 611,

        /// <summary>
        /// TooManyRequests aliases this code (612), not the standard 429.
        /// </summary>
        [ResourceEnumField(FaName = "فاصله زمانی مجاز بین آپلودها رعایت نشده است . لطفا دقایقی دیگر مجددا تلاش کنید")]
        FileUploadTimeError = 612,
        [ResourceEnumField(FaName = "خطای دسترسی")]
        AccessError = 613,
        [ResourceEnumField(FaName = "خطای احراز مجوز")]
        AuthorizationError = 614,
        [ResourceEnumField(FaName = "خطا در داده ها")]
        DataError = 615,
        ForceChangePassword = ForceResetPassword,
        ForceLogout = UserNeedToLoginAgain,
        InvalidAft = FingerPrintMismatch,
        InvalidUsernamePassword = InvalidUserOrPassword,
        /// <summary>
        /// IpError (620) and IsNotAuthenticated (621) are new values, not aliases, even though they
        /// sit among the alias lines.
        /// </summary>
        [ResourceEnumField(FaName = "دسترسی از این IP مجاز نیست")]
        IpError = 620,
        [ResourceEnumField(FaName = "کاربر احراز هویت نشده است")]
        IsNotAuthenticated = 621,
        MappingIsNotDone = NoMappingStructure,
        MappingNotComplete = NoMappingStructure,
        NoValidPeriodYet = NoEnabledPeriod,
        ReLogin = UserNeedToLoginAgain,
        RefreshActivePeriodList = ForceRefresh,
        SSOAuthenticationFailed = SSoUserUnauthorized,
        SessionExpiredAccessChanged = UserPermissionsHasChanged,
        TokenCompanyDesativated = CompanyIsNotActive,
        TooManyRequests = FileUploadTimeError,
        USER_ROLE_OR_PERMISSION_UPDATED = UserPermissionsHasChanged,
        /// <summary>
        /// UnAuthentication (632) carries the same Persian label as IsNotAuthenticated (621), so
        /// the label alone does not identify the code.
        /// </summary>
        [ResourceEnumField(FaName = "کاربر احراز هویت نشده است")]
        UnAuthentication = 632,
        [ResourceEnumField(FaName = "امکان دریافت حساب کاربری وجود ندارد")]
        UnableToClaim = 633,
        [ResourceEnumField(FaName = "امکان ایجاد توکن نشست وجود ندارد")]
        UnableToGenerateSessionToken = 634,
        /// <summary>
        /// Unknown is 635, not 0. No member is 0, so default(CustomHttpStatusCodes) has no name.
        /// </summary>
        [ResourceEnumField(FaName = "خطای نامشخص")]
        Unknown = 635,
        [ResourceEnumField(FaName = "احراز هویت کاربر انجام نشد")]
        UserAuthenticationFailed = 636,
        UserHasNoAccessibleCompany = UserHasNoAccessInSystem,
        UserLocked = UserIsLocked,
        [ResourceEnumField(FaName = "منوی کاربر تغییر کرده است. لطفا مجددا وارد شوید")]
        UserMenuReLogin = 639,
        UserNameHasChanged = DifferentUserName,
        UserPassive = UserIsNotActive,
        UserProfileChanged = AccountInfoChanged,
        UserWithoutCompany = UserHasNoAccessInSystem,
        SessionExpired = UserNeedToLoginAgain,
        PeriodClosed = PeriodIsClosed,
        PeriodNotAvaliable = PeriodIsDisabled,
        /// <summary>
        /// PeriodConsolidation equals ConsolidationInProgress (611). PeriodClosed equals 572 and
        /// PeriodNotAvaliable equals 573.
        /// </summary>
        PeriodConsolidation = ConsolidationInProgress
    }
}

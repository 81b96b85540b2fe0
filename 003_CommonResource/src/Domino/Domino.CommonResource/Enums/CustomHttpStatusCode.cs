using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum CustomHttpStatusCodes
    {
        [ResourceEnumField(FaName = "")]
        RecordNotFound = 503,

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

        [ResourceEnumField(FaName = "این حساب کاربری مجوز ورود به هیچ یک از شرکتهای تعریف شده در سیستم را ندارد")]
        UserHasNoAccessInSystem = 561,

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

        [ResourceEnumField()]
        AccountInfoChanged = 574,

        [ResourceEnumField(FaName = "احرازهویت کاربر در سامانه متمرکز انجام نشد")]
        SSoUserUnauthorized = 580,

        [ResourceEnumField(FaName = "پاسخی از سامانه متمرکز (sso) دریافت نشد ")]
        SSoTicketIsEmpty = 581,

        [ResourceEnumField(FaName = "این حساب کاربری تنها مجاز به ورود از طریق سیستم متمرکز می باشد")]
        UserMustLoginWithSSO = 582,

        [ResourceEnumField(FaName = "نام کاربری مورد نظر قبلا در سامانه ثبت شده است ")]
        SSOUserNameIsAlreadyExist = 583,

        [ResourceEnumField(FaName = "")]
        NoMappingStructure = 610,

        [ResourceEnumField(FaName = "")]
        ConsolidationInProgress = 611,

        [ResourceEnumField(FaName = "فاصله زمانی مجاز بین آپلودها رعایت نشده است . لطفا دقایقی دیگر مجددا تلاش کنید")]
        FileUploadTimeError = 612,
        [ResourceEnumField(FaName = "خطای دسترسی")]
        AccessError = 613,
        [ResourceEnumField(FaName = "خطای احراز مجوز")]
        AuthorizationError = 614,
        [ResourceEnumField(FaName = "خطا در داده ها")]
        DataError = 615,
        [ResourceEnumField(FaName = "لطفا رمز عبور خود را تغییر دهید")]
        ForceChangePassword = 616,
        [ResourceEnumField(FaName = "لطفا مجددا وارد سامانه شوید")]
        ForceLogout = 617,
        [ResourceEnumField(FaName = "توکن امنیتی درخواست نامعتبر است")]
        InvalidAft = 618,
        [ResourceEnumField(FaName = "نام کاربری و یا رمز عبور صحیح نیست")]
        InvalidUsernamePassword = 619,
        [ResourceEnumField(FaName = "دسترسی از این IP مجاز نیست")]
        IpError = 620,
        [ResourceEnumField(FaName = "کاربر احراز هویت نشده است")]
        IsNotAuthenticated = 621,
        [ResourceEnumField(FaName = "نگاشت انجام نشده است")]
        MappingIsNotDone = 622,
        [ResourceEnumField(FaName = "نگاشت کامل نشده است")]
        MappingNotComplete = 623,
        [ResourceEnumField(FaName = "هنوز دوره مالی معتبری وجود ندارد")]
        NoValidPeriodYet = 624,
        [ResourceEnumField(FaName = "لطفا مجددا وارد سامانه شوید")]
        ReLogin = 625,
        [ResourceEnumField(FaName = "فهرست دوره های فعال تغییر کرده است")]
        RefreshActivePeriodList = 626,
        [ResourceEnumField(FaName = "احرازهویت کاربر در سامانه متمرکز انجام نشد")]
        SSOAuthenticationFailed = 627,
        [ResourceEnumField(FaName = "دسترسی های شما تغییر کرده است. لطفا مجددا وارد شوید")]
        SessionExpiredAccessChanged = 628,
        [ResourceEnumField(FaName = "شرکت مربوط به توکن غیرفعال شده است")]
        TokenCompanyDesativated = 629,
        [ResourceEnumField(FaName = "تعداد درخواست ها بیش از حد مجاز است")]
        TooManyRequests = 630,
        [ResourceEnumField(FaName = "نقش یا مجوزهای کاربر تغییر کرده است")]
        USER_ROLE_OR_PERMISSION_UPDATED = 631,
        [ResourceEnumField(FaName = "کاربر احراز هویت نشده است")]
        UnAuthentication = 632,
        [ResourceEnumField(FaName = "امکان دریافت حساب کاربری وجود ندارد")]
        UnableToClaim = 633,
        [ResourceEnumField(FaName = "امکان ایجاد توکن نشست وجود ندارد")]
        UnableToGenerateSessionToken = 634,
        [ResourceEnumField(FaName = "خطای نامشخص")]
        Unknown = 635,
        [ResourceEnumField(FaName = "احراز هویت کاربر انجام نشد")]
        UserAuthenticationFailed = 636,
        [ResourceEnumField(FaName = "این حساب کاربری به هیچ شرکتی دسترسی ندارد")]
        UserHasNoAccessibleCompany = 637,
        [ResourceEnumField(FaName = "حساب کاربری شما مسدود شده است")]
        UserLocked = 638,
        [ResourceEnumField(FaName = "منوی کاربر تغییر کرده است. لطفا مجددا وارد شوید")]
        UserMenuReLogin = 639,
        [ResourceEnumField(FaName = "نام کاربری تغییر کرده است")]
        UserNameHasChanged = 640,
        [ResourceEnumField(FaName = "حساب کاربری غیرفعال می باشد")]
        UserPassive = 641,
        [ResourceEnumField(FaName = "مشخصات کاربر تغییر کرده است")]
        UserProfileChanged = 642,
        [ResourceEnumField(FaName = "کاربر به هیچ شرکتی متصل نیست")]
        UserWithoutCompany = 643,
        [ResourceEnumField(FaName = "")]
        SessionExpired = UserNeedToLoginAgain,
        [ResourceEnumField(FaName = "")]
        PeriodClosed = PeriodIsClosed,
        [ResourceEnumField(FaName = "")]
        PeriodNotAvaliable = PeriodIsDisabled,
        [ResourceEnumField(FaName = "")]
        PeriodConsolidation = ConsolidationInProgress
    }
}

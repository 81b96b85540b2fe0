/*
 * Catalogues the error codes that services and validators report. Each code is a public string
 * constant carrying a DescriptionAttribute from System.ComponentModel, whose Persian text is the
 * message the user sees. Most constants hold exactly their own name. NonDefinedErrorWithCode and
 * NumToken instead hold a {0} slot, and FileName's description reads as a bare label. Many
 * descriptions embed ${key} placeholders whose keys match Constants, CommonFormat.NameCommentLabel
 * and the nested Messages and Variables classes, so a key renamed on one side no longer lines up
 * with the other. Entries run roughly in alphabetical order of name.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Constants
{
    // Codes of the errors the services and validators return (ErrorMessage.Code, WithErrorCode). The value of each code is its own
    // name (codes are compared and looked up by name); its Description is the message shown to the user, where ${key} is replaced
    // with the value the caller puts under that key in ErrorMessage.KeyValues. Not static: it is also used as a generic argument.
    public class ErrorCodes
    {
        /// <summary>
        /// Says this access cannot be deleted; the text has no placeholder to fill.
        /// </summary>
        [Description("این دسترسی قابل حذف نیست")]
        public const string AccessCantBeDeleted = "AccessCantBeDeleted";
        /// <summary>
        /// Says account code ${Code} was not found in the account-code repository, so a caller
        /// supplying Code "1101" gets that code shown inline.
        /// </summary>
        [Description("کد حساب ${Code} در مخزن کدهای حساب یافت نشد")]
        public const string AccountCodeNotFoundInRepository = "AccountCodeNotFoundInRepository";
        /// <summary>
        /// Covers the repository itself being absent, as opposed to
        /// AccountCodeNotFoundInRepository, where the repository exists but one code is missing.
        /// </summary>
        [Description("مخزن کدهای حساب یافت نشد")]
        public const string AccountCodeRepositoryNotFound = "AccountCodeRepositoryNotFound";
        /// <summary>
        /// Says the account type of the node differs from that of the data, with two counts to
        /// fill: ValidCount and InvalidCount. For example, 8 and 2 render as "valid: 8 - invalid:
        /// 2".
        /// </summary>
        [Description("ماهیت حساب گره و داده ها متفاوت است (تعداد معتبر: ${ValidCount} - تعداد نامعتبر: ${InvalidCount})")]
        public const string AccountTypesOfNodeAndDataAreDifferent = "AccountTypesOfNodeAndDataAreDifferent";
        /// <summary>
        /// Says a column cannot be added to the account-code repository; no placeholder.
        /// </summary>
        [Description("افزودن ستون به مخزن کدهای حساب امکان پذیر نیست")]
        public const string AddColumnToAccountRepositoryNotPossible = "AddColumnToAccountRepositoryNotPossible";
        /// <summary>
        /// Covers deleting adjustment-document items, while the next code covers changing them, so
        /// the operation decides which one is raised.
        /// </summary>
        [Description("بندهای سند تعدیل قابل حذف نیستند")]
        public const string AdjustmentItemsCantBeDeleted = "AdjustmentItemsCantBeDeleted";
        [Description("بندهای سند تعدیل قابل تغییر نیستند")]
        public const string AdjustmentItemsCantChange = "AdjustmentItemsCantChange";
        /// <summary>
        /// Says another apportionment-documents table already exists, which means a second one is
        /// refused.
        /// </summary>
        [Description("جدول اسناد تسهیم دیگری از قبل وجود دارد")]
        public const string AnotherApportionmentDocumentTableAlreadyExist = "AnotherApportionmentDocumentTableAlreadyExist";
        /// <summary>
        /// Says another account-code repository already exists; it is the repository counterpart of
        /// the apportionment-table code above.
        /// </summary>
        [Description("مخزن کدهای حساب دیگری از قبل وجود دارد")]
        public const string AnotherCodeRepositoryAlreadyExist = "AnotherCodeRepositoryAlreadyExist";
        /// <summary>
        /// The format counterpart of the next code, which concerns type; both name the offending
        /// spot through ${QueryPart}.
        /// </summary>
        [Description("ستون های انتساب داده شده در ${QueryPart} با قالب ستون مقصد سازگار نیستند")]
        public const string AssignedColumnsToIncompatibleFormat = "AssignedColumnsToIncompatibleFormat";
        /// <summary>
        /// Says the type of the assigned columns in ${QueryPart} does not fit the type of the
        /// destination column.
        /// </summary>
        [Description("نوع ستون های انتساب داده شده در ${QueryPart} با نوع ستون مقصد سازگار نیست")]
        public const string AssignedColumnsToIncompatibleType = "AssignedColumnsToIncompatibleType";
        /// <summary>
        /// Its ${ErrorInfo} key is the same text as Messages.ERROR_INFO below ("ErrorInfo"), so
        /// that constant is the key to fill here.
        /// </summary>
        [Description("قالب فیلد ${ErrorInfo} با مقدار انتساب داده شده مطابقت ندارد")]
        public const string AssignedFieldFormatMisMatch = "AssignedFieldFormatMisMatch";
        /// <summary>
        /// Requires a Gregorian-date format for the assigned field; the next code is the same rule
        /// for the Persian (Solar Hijri) calendar.
        /// </summary>
        [Description("قالب فیلد انتساب داده شده باید تاریخ میلادی باشد")]
        public const string AssignedFieldFormatMustBeGregorianDate = "AssignedFieldFormatMustBeGregorianDate";
        [Description("قالب فیلد انتساب داده شده باید تاریخ شمسی باشد")]
        public const string AssignedFieldFormatMustBePersianDate = "AssignedFieldFormatMustBePersianDate";
        /// <summary>
        /// Says the assigned value is longer than allowed; the limit itself is not part of the
        /// message.
        /// </summary>
        [Description("طول مقدار انتساب داده شده بیش از حد مجاز است")]
        public const string AssignedValueIsTooLong = "AssignedValueIsTooLong";
        /// <summary>
        /// Names the expected format through ${Format}; the specific codes that follow cover one
        /// target kind each.
        /// </summary>
        [Description("مقدار انتساب داده شده باید با قالب ${Format} سازگار باشد")]
        public const string AssignedValueMustBeCompatibleWithFormat = "AssignedValueMustBeCompatibleWithFormat";
        /// <summary>
        /// Requires the assigned value to be a decimal number, while AssignedValueMustBeInt further
        /// down requires a whole number.
        /// </summary>
        [Description("مقدار انتساب داده شده باید عدد اعشاری باشد")]
        public const string AssignedValueMustBeDouble = "AssignedValueMustBeDouble";
        /// <summary>
        /// Requires a Gregorian date for the assigned value; AssignedValueMustBePersianDate is the
        /// Solar Hijri counterpart.
        /// </summary>
        [Description("مقدار انتساب داده شده باید تاریخ میلادی باشد")]
        public const string AssignedValueMustBeGregorianDate = "AssignedValueMustBeGregorianDate";
        [Description("مقدار انتساب داده شده باید عدد صحیح باشد")]
        public const string AssignedValueMustBeInt = "AssignedValueMustBeInt";
        [Description("مقدار انتساب داده شده باید تاریخ شمسی باشد")]
        public const string AssignedValueMustBePersianDate = "AssignedValueMustBePersianDate";
        /// <summary>
        /// Requires the assigned value to be a monetary amount; decimals are allowed, unlike the
        /// next code.
        /// </summary>
        [Description("مقدار انتساب داده شده باید مبلغ باشد")]
        public const string AssignedValueMustBePrice = "AssignedValueMustBePrice";
        /// <summary>
        /// Stricter than AssignedValueMustBePrice: the amount must have no decimal part, so 1500
        /// passes and 1500.5 fails.
        /// </summary>
        [Description("مقدار انتساب داده شده باید مبلغ بدون اعشار باشد")]
        public const string AssignedValueMustBePriceWithoutDecimal = "AssignedValueMustBePriceWithoutDecimal";
        /// <summary>
        /// Says automated column ${Field} cannot be given a value, because those columns are filled
        /// automatically.
        /// </summary>
        [Description("امکان مقداردهی ستون خودکار ${Field} وجود ندارد")]
        public const string AutomatedColumnCantBeInitialized = "AutomatedColumnCantBeInitialized";
        /// <summary>
        /// Says the balance-data codes have already been mapped.
        /// </summary>
        [Description("کدهای تراز قبلا نگاشت شده اند")]
        public const string BalanceDataCodesHaveBeenMapped = "BalanceDataCodesHaveBeenMapped";
        /// <summary>
        /// Says the balance-sheet file cannot be deleted; the next code names, through ${Title},
        /// the adjustment document that uses the file.
        /// </summary>
        [Description("فایل تراز قابل حذف نیست")]
        public const string BalanceSheetCantBeDeleted = "BalanceSheetCantBeDeleted";
        [Description("فایل تراز در سند تعدیل ${Title} استفاده شده است")]
        public const string BalanceSheetIsUsedInAdjustment = "BalanceSheetIsUsedInAdjustment";
        /// <summary>
        /// Says the boolean format in row ${item} is wrong. The following three codes state the
        /// specific boolean-format rules.
        /// </summary>
        [Description("قالب داده منطقی در ردیف ${item} صحیح نیست")]
        public const string BoolFormatNotCorrect = "BoolFormatNotCorrect";
        [Description("قالب گزینه های داده منطقی قابل قبول نیست")]
        public const string BoolItemsFormatNotAcceptable = "BoolItemsFormatNotAcceptable";
        /// <summary>
        /// Requires exactly two boolean options; with the pipe rule below, "Yes|No" passes while
        /// "Yes|No|Maybe" fails this one.
        /// </summary>
        [Description("مقادیر داده منطقی باید فقط دو گزینه باشند")]
        public const string BoolValuesShouldBeJustTwoItems = "BoolValuesShouldBeJustTwoItems";
        /// <summary>
        /// Requires the boolean options to be separated by "|", the same separator the enum-value
        /// rules use further down.
        /// </summary>
        [Description("مقادیر داده منطقی باید با | از هم جدا شوند")]
        public const string BoolValuesShouldBeSeparatedByPipe = "BoolValuesShouldBeSeparatedByPipe";
        /// <summary>
        /// Forbids a cell ${celladdress} from holding both a value and a text. The key here is
        /// lower case, whereas Constants.CellAddress holds "CellAddress".
        /// </summary>
        [Description("در سلول ${celladdress} مقدار و متن هر دو نمی توانند مقدار داشته باشند")]
        public const string BothValueAndTextCantHaveValue = "BothValueAndTextCantHaveValue";
        /// <summary>
        /// Says an unforeseen error happened during calculation. The CancelCalculation codes that
        /// follow each name the reason the run was cancelled.
        /// </summary>
        [Description("خطای پیش بینی نشده در محاسبه رخ داد")]
        public const string CalculationUnhandledError = "CalculationUnhandledError";
        [Description("محاسبه به دلیل بروز خطا در محاسبه لغو شد")]
        public const string CancelCalculationDueToCalculationError = "CancelCalculationDueToCalculationError";
        /// <summary>
        /// Its two placeholder keys are Persian words (field title and destination table code), so
        /// the KeyValues keys must be those exact Persian strings, not English names.
        /// </summary>
        [Description("محاسبه به دلیل خطا در تبدیل مقدار فیلد ${عنوان فیلد} در جدول مقصد ${کد جدول مقصد} لغو شد")]
        public const string CancelCalculationDueToConvertError = "CancelCalculationDueToConvertError";
        [Description("محاسبه به دلیل خطا در به روزرسانی اطلاعات لغو شد")]
        public const string CancelCalculationDueToUpdateError = "CancelCalculationDueToUpdateError";
        /// <summary>
        /// Covers a cancellation caused by a fatal error, as distinct from the calculation,
        /// conversion and update errors above.
        /// </summary>
        [Description("محاسبه به دلیل بروز خطای جدی لغو شد")]
        public const string CancelCalculationFatalError = "CancelCalculationFatalError";
        /// <summary>
        /// Says the transfer routine for ${NameCommentLabel} found fewer than one record. That key
        /// is the same text as CommonFormat.NameCommentLabel, the document title.
        /// </summary>
        [Description("محاسبه لغو شد: برای روال انتقال ${NameCommentLabel} کمتر از یک رکورد یافت شد")]
        public const string CancelCalculationLessThanOneRecordForTransferor = "CancelCalculationLessThanOneRecordForTransferor";
        /// <summary>
        /// Together with the previous code, demands exactly one record for the transfer routine:
        /// zero records raises the first code, two or more raise this one.
        /// </summary>
        [Description("محاسبه لغو شد: برای روال انتقال ${NameCommentLabel} بیش از یک رکورد یافت شد")]
        public const string CancelCalculationMoreThanOneRecordForTransferor = "CancelCalculationMoreThanOneRecordForTransferor";
        /// <summary>
        /// Says the apportionment-documents table was not found; the next five codes say the same
        /// for the calculation, destination, expense and source tables and for mapped codes.
        /// </summary>
        [Description("محاسبه لغو شد: جدول اسناد تسهیم یافت نشد")]
        public const string CancelCalculationNoApportionDocumentTableFound = "CancelCalculationNoApportionDocumentTableFound";
        [Description("محاسبه لغو شد: جدول محاسبات یافت نشد")]
        public const string CancelCalculationNoCalculationTable = "CancelCalculationNoCalculationTable";
        [Description("محاسبه لغو شد: جدول مقصد یافت نشد")]
        public const string CancelCalculationNoDestinationTableFound = "CancelCalculationNoDestinationTableFound";
        [Description("محاسبه لغو شد: جدول هزینه یافت نشد")]
        public const string CancelCalculationNoExpenseTable = "CancelCalculationNoExpenseTable";
        /// <summary>
        /// Names the routine through ${DocumentTitle} and says no mapped code was found.
        /// </summary>
        [Description("محاسبه روال ${DocumentTitle} لغو شد: کد نگاشت شده ای یافت نشد")]
        public const string CancelCalculationNoMappedCode = "CancelCalculationNoMappedCode";
        /// <summary>
        /// Takes four keys: DocumentTitle, DynamicTableKey, NameCommentLabel, and the same Persian
        /// destination-table-code key used by CancelCalculationDueToConvertError.
        /// </summary>
        [Description("محاسبه روال ${DocumentTitle} لغو شد: رکوردی در جدول مبدا ${DynamicTableKey} برای ${NameCommentLabel} یافت نشد (جدول مقصد: ${کد جدول مقصد})")]
        public const string CancelCalculationNoSourceRecord = "CancelCalculationNoSourceRecord";
        [Description("محاسبه لغو شد: جدول مبدا یافت نشد")]
        public const string CancelCalculationNoSourceTable = "CancelCalculationNoSourceTable";
        /// <summary>
        /// Blocks changing the default row and column while content exists.
        /// </summary>
        [Description("به دلیل وجود محتوا امکان تغییر سطر و ستون پیش فرض وجود ندارد")]
        public const string CannotChangeDefaultRowColDueToContent = "CannotChangeDefaultRowColDueToContent";
        /// <summary>
        /// Says default tags cannot be deleted; the next code covers a tag that is in use.
        /// </summary>
        [Description("برچسب های پیش فرض قابل حذف نیستند")]
        public const string CantDeleteDefaultTags = "CantDeleteDefaultTags";
        /// <summary>
        /// Names tag ${FieldName}, how many adjustment documents use it (${Count}, e.g. 3) and
        /// their ${Period}.
        /// </summary>
        [Description("برچسب ${FieldName} در ${Count} سند تعدیل دوره ${Period} استفاده شده و قابل حذف نیست")]
        public const string CantDeleteUsedAdjustmentTag = "CantDeleteUsedAdjustmentTag";
        /// <summary>
        /// Its ${Address} key is the same text as Constants.JavascriptValidationRule.Address. It
        /// forbids a group sum and a grand total in the same row.
        /// </summary>
        [Description("در سلول ${Address} جمع گروه و جمع کل نمی توانند در یک سطر باشند")]
        public const string CantHaveGroupAndTotalInSameRow = "CantHaveGroupAndTotalInSameRow";
        /// <summary>
        /// Allows at most one group sum per column; a second one in that column raises this code
        /// with the cell's ${Address}.
        /// </summary>
        [Description("در سلول ${Address}: یک ستون نمی تواند چند جمع گروه داشته باشد")]
        public const string CantHaveMultipleGroupSumInColumn = "CantHaveMultipleGroupSumInColumn";
        /// <summary>
        /// Allows at most one grand total per column, in the same way as the group-sum rule above.
        /// </summary>
        [Description("در سلول ${Address}: یک ستون نمی تواند چند جمع کل داشته باشد")]
        public const string CantHaveMultipleTotalSumInColumn = "CantHaveMultipleTotalSumInColumn";
        /// <summary>
        /// Says the cell address cannot be empty and gives its position through ${row} and ${col}.
        /// </summary>
        [Description("آدرس سلول در سطر ${row} و ستون ${col} نمی تواند خالی باشد")]
        public const string CellAddressCantBeEmpty = "CellAddressCantBeEmpty";
        /// <summary>
        /// Says cell ${Address} may contain nothing but nodes.
        /// </summary>
        [Description("سلول ${Address} فقط می تواند شامل گره باشد")]
        public const string CellCanContainJustNodes = "CellCanContainJustNodes";
        /// <summary>
        /// Says a closed financial period cannot be deleted; the next code covers editing one.
        /// </summary>
        [Description("دوره مالی بسته شده قابل حذف نیست")]
        public const string ClosedPeriodDeleteFailed = "ClosedPeriodDeleteFailed";
        [Description("دوره مالی بسته شده قابل ویرایش نیست")]
        public const string ClosedPeriodUpdateFailed = "ClosedPeriodUpdateFailed";
        /// <summary>
        /// Requires a merged-column count above zero, so a colspan of 0 fails and 1 passes. The
        /// cell key celladdress is lower case.
        /// </summary>
        [Description("تعداد ستون های ادغام شده در سلول ${celladdress} باید بزرگتر از صفر باشد")]
        public const string ColspanMustBeGreaterThenZero = "ColspanMustBeGreaterThenZero";
        /// <summary>
        /// Says the column name in row ${item} has an illegal character; it is paired with
        /// ColumnNeedsFormat for the same ${item} row.
        /// </summary>
        [Description("نام ستون ردیف ${item} دارای کاراکتر غیرمجاز است")]
        public const string ColumnNameHasIllegalCharacters = "ColumnNameHasIllegalCharacters";
        [Description("ستون ردیف ${item} نیاز به قالب دارد")]
        public const string ColumnNeedsFormat = "ColumnNeedsFormat";
        /// <summary>
        /// Says a column number cannot be zero, while the next code covers numbers outside the
        /// allowed range.
        /// </summary>
        [Description("شماره ستون نمی تواند صفر باشد")]
        public const string ColumnNumberCantBeZero = "ColumnNumberCantBeZero";
        [Description("شماره ستون خارج از محدوده مجاز است")]
        public const string ColumnNumberOutOfRange = "ColumnNumberOutOfRange";
        /// <summary>
        /// Blocks deleting ${CompanyName} because it is consolidated in ${Title}.
        /// </summary>
        [Description("شرکت ${CompanyName} به دلیل تلفیق شدن در ${Title} قابل حذف نیست")]
        public const string CompanyCantBeDeletedDueToBeingConsolidated = "CompanyCantBeDeletedDueToBeingConsolidated";
        /// <summary>
        /// Says the main company cannot be deleted; no placeholder.
        /// </summary>
        [Description("شرکت اصلی قابل حذف نیست")]
        public const string CompanyCantBeDeletedDueToBeingMain = "CompanyCantBeDeletedDueToBeingMain";
        /// <summary>
        /// Blocks deleting ${CompanyName} because it is used in ${Title} of period ${PeriodName}.
        /// </summary>
        [Description("شرکت ${CompanyName} در ${Title} دوره ${PeriodName} استفاده شده و قابل حذف نیست")]
        public const string CompanyCantBeDeletedDueToBeingUsed = "CompanyCantBeDeletedDueToBeingUsed";
        /// <summary>
        /// Blocks deleting a company that has subsidiaries; the next code covers one that has a
        /// financial period.
        /// </summary>
        [Description("شرکت به دلیل داشتن زیرمجموعه قابل حذف نیست")]
        public const string CompanyCantBeDeletedDueToChildren = "CompanyCantBeDeletedDueToChildren";
        [Description("شرکت به دلیل داشتن دوره مالی قابل حذف نیست")]
        public const string CompanyCantBeDeletedDueToPeriod = "CompanyCantBeDeletedDueToPeriod";
        /// <summary>
        /// Says the main company cannot be disabled, mirroring the delete rule for it above.
        /// </summary>
        [Description("شرکت اصلی قابل غیرفعال شدن نیست")]
        public const string CompanyCantBeDisabledDueToBeingMain = "CompanyCantBeDisabledDueToBeingMain";
        /// <summary>
        /// Blocks disabling a company that has a submitted period.
        /// </summary>
        [Description("شرکت به دلیل داشتن دوره مالی ارسال شده قابل غیرفعال شدن نیست")]
        public const string CompanyCantBeDisabledDueToSubmittedPeriod = "CompanyCantBeDisabledDueToSubmittedPeriod";
        /// <summary>
        /// Forbids a company from being its own parent. DescendentCompanyCantBeParentOfItsParent
        /// further down covers the longer loop through a descendant.
        /// </summary>
        [Description("شرکت نمی تواند والد خودش باشد")]
        public const string CompanyCantBeParentOfItself = "CompanyCantBeParentOfItself";
        /// <summary>
        /// Stops a company from deleting itself; the next code stops it from disabling itself.
        /// </summary>
        [Description("شرکت نمی تواند خودش را حذف کند")]
        public const string CompanyCantDeleteItself = "CompanyCantDeleteItself";
        [Description("شرکت نمی تواند خودش را غیرفعال کند")]
        public const string CompanyCantDisableItself = "CompanyCantDisableItself";
        /// <summary>
        /// Says the parent of ${CompanyName} cannot change because the company is consolidated in
        /// ${Title}.
        /// </summary>
        [Description("والد شرکت ${CompanyName} به دلیل تلفیق شدن در ${Title} قابل تغییر نیست")]
        public const string CompanyParentCantBeChangedDueToBeingConsolidated = "CompanyParentCantBeChangedDueToBeingConsolidated";
        [Description("والد شرکت به دلیل داشتن دوره مالی قابل تغییر نیست")]
        public const string CompanyParentCantBeChangedDueToPeriod = "CompanyParentCantBeChangedDueToPeriod";
        /// <summary>
        /// Says the main company's parent cannot change.
        /// </summary>
        [Description("والد شرکت اصلی قابل تغییر نیست")]
        public const string CompanyParentCantChangeDutToBeingMain = "CompanyParentCantChangeDutToBeingMain";
        /// <summary>
        /// Says the company's state cannot change because of consolidation.
        /// </summary>
        [Description("وضعیت شرکت به دلیل تلفیق قابل تغییر نیست")]
        public const string CompanyStateTypeCantChangeDueToConsolidation = "CompanyStateTypeCantChangeDueToConsolidation";
        /// <summary>
        /// Says an archived period cannot be a comparative period. The next two codes say the same
        /// for closed and disabled periods.
        /// </summary>
        [Description("دوره مالی بایگانی شده نمی تواند دوره مقایسه ای باشد")]
        public const string ComparativeCantForArchivedPeriod = "ComparativeCantForArchivedPeriod";
        [Description("دوره مالی بسته شده نمی تواند دوره مقایسه ای باشد")]
        public const string ComparativeCantForClosedPeriod = "ComparativeCantForClosedPeriod";
        [Description("دوره مالی غیرفعال نمی تواند دوره مقایسه ای باشد")]
        public const string ComparativeCantForDisabledPeriod = "ComparativeCantForDisabledPeriod";
        /// <summary>
        /// Says the number of comparative periods exceeds the limit; the limit is not in the
        /// message.
        /// </summary>
        [Description("تعداد دوره های مقایسه ای بیش از حد مجاز است")]
        public const string ComparativePeriodsMax = "ComparativePeriodsMax";
        /// <summary>
        /// Says calculation stopped because of computational limits.
        /// </summary>
        [Description("محاسبه به دلیل محدودیت های محاسباتی متوقف شد")]
        public const string ComputationalLimitationFatalError = "ComputationalLimitationFatalError";
        /// <summary>
        /// Says the condition operator does not fit the left side of the condition; the next code
        /// says the same of the right side.
        /// </summary>
        [Description("عملگر شرط با سمت چپ شرط سازگار نیست")]
        public const string ConditionOperatorNotMatchWithLeftSide = "ConditionOperatorNotMatchWithLeftSide";
        [Description("سمت راست شرط با سمت چپ آن سازگار نیست")]
        public const string ConditionRightSideNotMatchWithLeftSide = "ConditionRightSideNotMatchWithLeftSide";
        /// <summary>
        /// Says a confirmed adjustment document cannot be deleted; the next code covers editing
        /// one.
        /// </summary>
        [Description("سند تعدیل تایید شده قابل حذف نیست")]
        public const string ConfirmedAdjustmentDeleteFailed = "ConfirmedAdjustmentDeleteFailed";
        [Description("سند تعدیل تایید شده قابل ویرایش نیست")]
        public const string ConfirmedAdjustmentUpdateFailed = "ConfirmedAdjustmentUpdateFailed";
        /// <summary>
        /// Says a confirmed financial period cannot be deleted.
        /// </summary>
        [Description("دوره مالی تایید شده قابل حذف نیست")]
        public const string ConfirmedPeriodDeleteFailed = "ConfirmedPeriodDeleteFailed";
        /// <summary>
        /// Its two keys are the same text as Constants.CurrentTableRegion and
        /// Constants.TableRegion. It reports that one sort region overlaps another.
        /// </summary>
        [Description("ناحیه مرتب سازی ${CurrentTableRegion} با ناحیه ${TableRegion} تداخل دارد")]
        public const string ConflictedSortRegions = "ConflictedSortRegions";
        /// <summary>
        /// Says a period consolidated in the trees listed under ${treesName} cannot be rejected.
        /// The key starts with a lower-case t.
        /// </summary>
        [Description("دوره مالی تلفیق شده در درختواره های ${treesName} قابل برگشت نیست")]
        public const string ConsolidatedPeriodCantBeRejected = "ConsolidatedPeriodCantBeRejected";
        /// <summary>
        /// Asks the user to wait because consolidation is already running.
        /// </summary>
        [Description("عملیات تلفیق در حال انجام است. لطفا تا پایان آن صبر کنید")]
        public const string ConsolidationIsInProgress = "ConsolidationIsInProgress";
        /// <summary>
        /// Says copying table data failed.
        /// </summary>
        [Description("کپی اطلاعات جدول ناموفق بود")]
        public const string CopyTableDataFailed = "CopyTableDataFailed";
        /// <summary>
        /// Requires the creation date to fall inside the financial period.
        /// </summary>
        [Description("تاریخ ایجاد باید در محدوده دوره مالی باشد")]
        public const string CreatedDateMustBeInPeriod = "CreatedDateMustBeInPeriod";
        [Description("نوع ارز مطابقت ندارد")]
        public const string CurrencyTypeMismatch = "CurrencyTypeMismatch";
        /// <summary>
        /// Says the current password is wrong; the next rule on passwords forbids reusing it as the
        /// new one.
        /// </summary>
        [Description("رمز عبور فعلی صحیح نیست")]
        public const string CurrentPasswordIsNotCorrect = "CurrentPasswordIsNotCorrect";
        /// <summary>
        /// Says the number of characters in the date format is wrong; the following codes cover
        /// illegal characters and the row.
        /// </summary>
        [Description("تعداد کاراکترهای قالب تاریخ صحیح نیست")]
        public const string DateFormatCharactersCountNotCorrect = "DateFormatCharactersCountNotCorrect";
        [Description("قالب تاریخ دارای کاراکتر غیرمجاز است")]
        public const string DateFormatHasIllegalCharacters = "DateFormatHasIllegalCharacters";
        [Description("قالب تاریخ در ردیف ${item} صحیح نیست")]
        public const string DateFormatNotCorrect = "DateFormatNotCorrect";
        /// <summary>
        /// Requires all date separators to match, so "yyyy/MM/dd" passes and "yyyy/MM-dd" fails.
        /// </summary>
        [Description("جداکننده های تاریخ باید یکسان باشند")]
        public const string DateSeparatorsMustBeTheSame = "DateSeparatorsMustBeTheSame";
        /// <summary>
        /// Says a decimal value is not allowed in row ${row}.
        /// </summary>
        [Description("مقدار اعشاری در ردیف ${row} مجاز نیست")]
        public const string DecimalNotAllowed = "DecimalNotAllowed";
        /// <summary>
        /// Blocks deleting ${FieldName} because the conditions of ${RecordTitle} use it.
        /// </summary>
        [Description("حذف فیلد ${FieldName} به دلیل استفاده در شرط های ${RecordTitle} امکان پذیر نیست")]
        public const string DeleteFieldNotPossibleDueToInvalidConditions = "DeleteFieldNotPossibleDueToInvalidConditions";
        /// <summary>
        /// Says primary field ${FieldName} cannot be deleted; UpdatePrimaryFieldsNotPossible covers
        /// editing it.
        /// </summary>
        [Description("حذف فیلد اصلی ${FieldName} امکان پذیر نیست")]
        public const string DeletePrimaryFieldsNotPossible = "DeletePrimaryFieldsNotPossible";
        /// <summary>
        /// Says the dependencies are not complete.
        /// </summary>
        [Description("وابستگی ها کامل نیستند")]
        public const string DependencyNotComplete = "DependencyNotComplete";
        /// <summary>
        /// Stops a descendant company from becoming parent of its own ancestor, which would make
        /// the company tree loop.
        /// </summary>
        [Description("شرکت زیرمجموعه نمی تواند والد شرکت بالادست خود باشد")]
        public const string DescendentCompanyCantBeParentOfItsParent = "DescendentCompanyCantBeParentOfItsParent";
        [Description("طول توضیحات بیش از حد مجاز است")]
        public const string DescriptionIsTooLong = "DescriptionIsTooLong";
        /// <summary>
        /// Says the destination account-code condition does not match ${SheetType}.
        /// </summary>
        [Description("شرط کد حساب مقصد با ${SheetType} مطابقت ندارد")]
        public const string DestinationAccountCodeConditionMismatch = "DestinationAccountCodeConditionMismatch";
        /// <summary>
        /// Says a disabled adjustment document cannot be edited.
        /// </summary>
        [Description("سند تعدیل غیرفعال قابل ویرایش نیست")]
        public const string DisablesAdjustmentUpdateFailed = "DisablesAdjustmentUpdateFailed";
        /// <summary>
        /// Says the aggregation condition of the routine is wrong; the next code is the general
        /// routine-condition error.
        /// </summary>
        [Description("شرط تجمیع روال صحیح نیست")]
        public const string DocumentConditionAggregationNotCorrect = "DocumentConditionAggregationNotCorrect";
        [Description("شرط روال صحیح نیست")]
        public const string DocumentConditionNotCorrect = "DocumentConditionNotCorrect";
        /// <summary>
        /// The part before the underscore names the design area; this code and the next cover the
        /// expense-center table condition and the source table condition.
        /// </summary>
        [Description("شرط جدول مراکز هزینه در طراحی روال صحیح نیست")]
        public const string DocumentPropertyDesign_ExpenseCenterTableConditionNotCorrect = "DocumentPropertyDesign_ExpenseCenterTableConditionNotCorrect";
        [Description("شرط جدول مبدا در طراحی روال صحیح نیست")]
        public const string DocumentPropertyDesign_SourceTableConditionNotCorrect = "DocumentPropertyDesign_SourceTableConditionNotCorrect";
        /// <summary>
        /// Warns that routine ${DocumentTitle} would create unacceptable records for
        /// ${NameCommentLabel}.
        /// </summary>
        [Description("روال ${DocumentTitle} رکوردهای غیرقابل قبول برای ${NameCommentLabel} ایجاد خواهد کرد")]
        public const string DocumentWillGenerateUnacceptableRecords = "DocumentWillGenerateUnacceptableRecords";
        /// <summary>
        /// Says cell address ${CellAddress} is repeated. The key is the same text as
        /// Constants.CellAddress.
        /// </summary>
        [Description("آدرس سلول ${CellAddress} تکراری است")]
        public const string DuplicateCellAddressFound = "DuplicateCellAddressFound";
        /// <summary>
        /// Blocks changing the type or format of ${FieldName}, and deleting it, because
        /// ${RecordTitle} uses it; the next code is the same without placeholders.
        /// </summary>
        [Description("ویرایش نوع یا قالب و حذف فیلد ${FieldName} به دلیل استفاده در ${RecordTitle} امکان پذیر نیست")]
        public const string EditTypeOrFormatAndDeleteFieldNotPossible = "EditTypeOrFormatAndDeleteFieldNotPossible";
        [Description("ویرایش نوع یا قالب فیلد امکان پذیر نیست")]
        public const string EditTypeOrFormatNotPossible = "EditTypeOrFormatNotPossible";
        /// <summary>
        /// Says an applied code was found and shows it through ${BalanceDataError}.
        /// </summary>
        [Description("کد اثر داده شده یافت شد: ${BalanceDataError}")]
        public const string EffectedCodeFound = "EffectedCodeFound";
        /// <summary>
        /// Says the email address is not valid.
        /// </summary>
        [Description("پست الکترونیک معتبر نیست")]
        public const string EmailNotValid = "EmailNotValid";
        /// <summary>
        /// Requires the enum format to have two parts; together with the bracket rule below, each
        /// of the two parts sits inside brackets.
        /// </summary>
        [Description("قالب مجموعه باید دو بخش داشته باشد")]
        public const string EnumFormatNeedsTwoParts = "EnumFormatNeedsTwoParts";
        /// <summary>
        /// Says the enum format in row ${item} is wrong. The codes after it state the individual
        /// enum rules.
        /// </summary>
        [Description("قالب مجموعه در ردیف ${item} صحیح نیست")]
        public const string EnumFormatNotCorrect = "EnumFormatNotCorrect";
        [Description("بخش های قالب مجموعه باید داخل کروشه باشند")]
        public const string EnumFormatPartsMustBeInBracket = "EnumFormatPartsMustBeInBracket";
        /// <summary>
        /// Says the enum keys and values in row ${item} are not unique;
        /// EnumKeysAndValuesMustBeUnique is the same rule without a row.
        /// </summary>
        [Description("کلیدها و مقادیر مجموعه در ردیف ${item} یکتا نیستند")]
        public const string EnumKeyValuesAreNotUnique = "EnumKeyValuesAreNotUnique";
        /// <summary>
        /// Requires as many keys as values, so three keys against two values fail.
        /// </summary>
        [Description("تعداد کلیدها و مقادیر مجموعه باید برابر باشد")]
        public const string EnumKeysAndValuesMustBeEqualInNumbers = "EnumKeysAndValuesMustBeEqualInNumbers";
        [Description("کلیدها و مقادیر مجموعه باید یکتا باشند")]
        public const string EnumKeysAndValuesMustBeUnique = "EnumKeysAndValuesMustBeUnique";
        /// <summary>
        /// Says enum values cannot be empty.
        /// </summary>
        [Description("مقادیر مجموعه نمی توانند خالی باشند")]
        public const string EnumValuesCantBeNullOrEmpty = "EnumValuesCantBeNullOrEmpty";
        [Description("قالب مقادیر مجموعه قابل قبول نیست")]
        public const string EnumValuesFormatNotAcceptable = "EnumValuesFormatNotAcceptable";
        /// <summary>
        /// Requires enum values to be separated by "|", as with the boolean options.
        /// </summary>
        [Description("مقادیر مجموعه باید با | از هم جدا شوند")]
        public const string EnumValuesShouldBeSeparatedByPipe = "EnumValuesShouldBeSeparatedByPipe";
        /// <summary>
        /// Requires more than one enum value, so a single-item set fails.
        /// </summary>
        [Description("مجموعه باید بیش از یک مقدار داشته باشد")]
        public const string EnumsValuesMustBeMoreThanOne = "EnumsValuesMustBeMoreThanOne";
        /// <summary>
        /// Names the table template through ${Repport}, with a double p;
        /// ReportTemplateContentIsNull uses the same key spelling.
        /// </summary>
        [Description("خطا در محاسبه قالب جدول ${Repport}")]
        public const string ErrorInCalculatingReportTemplate = "ErrorInCalculatingReportTemplate";
        /// <summary>
        /// Says the Excel file's cells are empty; the next code reports incomplete columns by
        /// ${row}.
        /// </summary>
        [Description("سلول های فایل اکسل خالی هستند")]
        public const string ExcelCellsFileAreEmpty = "ExcelCellsFileAreEmpty";
        [Description("ستون های فایل اکسل در ردیف ${row} کامل نیستند")]
        public const string ExcelColumnsNotComplete = "ExcelColumnsNotComplete";
        /// <summary>
        /// Says the entered expression is not arithmetic.
        /// </summary>
        [Description("عبارت وارد شده محاسباتی نیست")]
        public const string ExpressionIsNotArithmetic = "ExpressionIsNotArithmetic";
        /// <summary>
        /// Says logging in to a disabled company is not possible.
        /// </summary>
        [Description("ورود به شرکت غیرفعال امکان پذیر نیست")]
        public const string FailToLoginToDisabledCompany = "FailToLoginToDisabledCompany";
        /// <summary>
        /// Says the fax number has the wrong length; the next code requires it to be numeric.
        /// </summary>
        [Description("طول شماره فکس صحیح نیست")]
        public const string FaxLengthNotCorrect = "FaxLengthNotCorrect";
        [Description("شماره فکس باید عددی باشد")]
        public const string FaxMustBeNumeric = "FaxMustBeNumeric";
        /// <summary>
        /// Says the file's columns in row ${row} are incomplete; it is the non-Excel counterpart of
        /// ExcelColumnsNotComplete.
        /// </summary>
        [Description("ستون های فایل در ردیف ${row} کامل نیستند")]
        public const string FileColumnsNotComplete = "FileColumnsNotComplete";
        /// <summary>
        /// Says the file's debit or credit column contains letters.
        /// </summary>
        [Description("ستون بدهکار یا بستانکار فایل دارای حروف است")]
        public const string FileCreditorOrDebtorHasAlphabet = "FileCreditorOrDebtorHasAlphabet";
        /// <summary>
        /// Covers a file whose effect has been cancelled. The next codes cover a file already
        /// applied, one not yet applied and one applied on a tree.
        /// </summary>
        [Description("اثر فایل لغو شده است")]
        public const string FileEffectHasBeenCancelled = "FileEffectHasBeenCancelled";
        [Description("فایل قبلا اثر داده شده است")]
        public const string FileHasBeenEffected = "FileHasBeenEffected";
        /// <summary>
        /// Says the file contains a non-alphanumeric character.
        /// </summary>
        [Description("فایل دارای کاراکتر غیرمجاز است")]
        public const string FileHasNonAlphanumericCharacter = "FileHasNonAlphanumericCharacter";
        [Description("فایل اثر داده نشده است")]
        public const string FileHasNotBeenEffected = "FileHasNotBeenEffected";
        /// <summary>
        /// Says a code or title in the file is empty; the next code covers an empty debit or
        /// credit.
        /// </summary>
        [Description("فایل دارای کد یا عنوان خالی است")]
        public const string FileHasNullCodeOrTitle = "FileHasNullCodeOrTitle";
        [Description("فایل دارای بدهکار یا بستانکار خالی است")]
        public const string FileHasNullDebtorOrCreditor = "FileHasNullDebtorOrCreditor";
        /// <summary>
        /// Says the file has a repeated code and shows the offending line through
        /// ${LineErrorField}.
        /// </summary>
        [Description("فایل دارای کد تکراری است: ${LineErrorField}")]
        public const string FileHasRepeatedCode = "FileHasRepeatedCode";
        [Description("فایل روی درختواره اثر داده شده است")]
        public const string FileIsEffectedOnTree = "FileIsEffectedOnTree";
        /// <summary>
        /// Its description is just "file name", a label rather than an error message, and it has no
        /// placeholder.
        /// </summary>
        [Description("نام فایل")]
        public const string FileName = "FileName";
        /// <summary>
        /// Says the file mapping is not complete.
        /// </summary>
        [Description("نگاشت فایل کامل نیست")]
        public const string FileNotMappedCompletely = "FileNotMappedCompletely";
        [Description("خواندن فایل با مشکل مواجه شد")]
        public const string FileReadingHasProblem = "FileReadingHasProblem";
        /// <summary>
        /// Says debit and credit totals are not equal. For example, debits of 1000 against credits
        /// of 950 give ${DiffTransaction} 50.
        /// </summary>
        [Description("جمع بدهکار و بستانکار فایل برابر نیست (اختلاف: ${DiffTransaction})")]
        public const string FileTotalsAreNotEqual = "FileTotalsAreNotEqual";
        /// <summary>
        /// Says the first name has the wrong length; the next code requires it to be written in
        /// Persian.
        /// </summary>
        [Description("طول نام صحیح نیست")]
        public const string FirstNameLengthIssue = "FirstNameLengthIssue";
        [Description("نام باید فارسی باشد")]
        public const string FirstNameMustBePersian = "FirstNameMustBePersian";
        /// <summary>
        /// Says copying the account-code repository is not allowed.
        /// </summary>
        [Description("کپی مخزن کدهای حساب مجاز نیست")]
        public const string ForbiddenAccountRepositoryCopy = "ForbiddenAccountRepositoryCopy";
        /// <summary>
        /// Blocks changing the account type of ${Leaf} because the formula ${Item} uses it.
        /// </summary>
        [Description("تغییر ماهیت حساب ${Leaf} به دلیل استفاده در فرمول ${Item} مجاز نیست")]
        public const string ForbiddenAccountTypeChangeDueToFormula = "ForbiddenAccountTypeChangeDueToFormula";
        /// <summary>
        /// Says changing the balance-sheet file is not allowed.
        /// </summary>
        [Description("تغییر فایل تراز مجاز نیست")]
        public const string ForbiddenBalanceSheetChange = "ForbiddenBalanceSheetChange";
        /// <summary>
        /// Its ${Node} key is the same text as Constants.Node. It blocks changing that node's
        /// cash-flow formula because of the period's state.
        /// </summary>
        [Description("تغییر فرمول جریان وجوه نقد گره ${Node} به دلیل وضعیت دوره مالی مجاز نیست")]
        public const string ForbiddenCashFlowFormulaChangeDueToPeriod = "ForbiddenCashFlowFormulaChangeDueToPeriod";
        /// <summary>
        /// Blocks changing the cash-flow type because of the period's state; the next two codes
        /// forbid changing the company and the tree.
        /// </summary>
        [Description("تغییر نوع جریان وجوه نقد به دلیل وضعیت دوره مالی مجاز نیست")]
        public const string ForbiddenCashFlowTypeChangeDueToPeriod = "ForbiddenCashFlowTypeChangeDueToPeriod";
        [Description("تغییر شرکت مجاز نیست")]
        public const string ForbiddenCompanyChange = "ForbiddenCompanyChange";
        [Description("تغییر درختواره مجاز نیست")]
        public const string ForbiddenTreeChange = "ForbiddenTreeChange";
        /// <summary>
        /// Says a form with a similar name already exists.
        /// </summary>
        [Description("فرمی با نام مشابه از قبل وجود دارد")]
        public const string FormWithSimilarNameAlreadyExists = "FormWithSimilarNameAlreadyExists";
        /// <summary>
        /// Forbids a cell's formula from using that same cell, e.g. a formula in A1 that refers to
        /// A1. The key is lower case.
        /// </summary>
        [Description("فرمول سلول ${celladdress} نمی تواند شامل خود سلول باشد")]
        public const string FormulaCantContainCellItself = "FormulaCantContainCellItself";
        /// <summary>
        /// Says a sort region larger than ${TableRegion} was found.
        /// </summary>
        [Description("ناحیه مرتب سازی بزرگتر از ${TableRegion} یافت شد")]
        public const string GreaterSortRegionFound = "GreaterSortRegionFound";
        /// <summary>
        /// Says the group-sum function in cell ${Address} needs grouping to be defined.
        /// </summary>
        [Description("تابع جمع گروه در سلول ${Address} نیاز به گروه بندی دارد")]
        public const string GroupSumFunctionNeedsGrouping = "GroupSumFunctionNeedsGrouping";
        /// <summary>
        /// Warns the user that the server will restart shortly.
        /// </summary>
        [Description("سرور به زودی راه اندازی مجدد خواهد شد")]
        public const string IISWillRestartShortly = "IISWillRestartShortly";
        /// <summary>
        /// Says an illegal character was entered; no placeholder.
        /// </summary>
        [Description("کاراکتر غیرمجاز وارد شده است")]
        public const string IllegalCharacter = "IllegalCharacter";
        /// <summary>
        /// Says the image upload failed.
        /// </summary>
        [Description("بارگذاری تصویر ناموفق بود")]
        public const string ImageUploadFailed = "ImageUploadFailed";
        /// <summary>
        /// Says the number of comparative periods does not match.
        /// </summary>
        [Description("تعداد دوره های مقایسه ای سازگار نیست")]
        public const string IncompatibleComparativeCount = "IncompatibleComparativeCount";
        /// <summary>
        /// Says an ineffective adjustment document cannot be edited.
        /// </summary>
        [Description("سند تعدیل بلااثر قابل ویرایش نیست")]
        public const string IneffectiveAdjustmentUpdateFailed = "IneffectiveAdjustmentUpdateFailed";
        /// <summary>
        /// Says the entered date does not fit ${Format}.
        /// </summary>
        [Description("تاریخ ورودی با قالب ${Format} سازگار نیست")]
        public const string InputDateNotCompatibleWithFormat = "InputDateNotCompatibleWithFormat";
        /// <summary>
        /// Says the value of cell ${celladdress} is not valid, using the lower-case key again.
        /// </summary>
        [Description("مقدار سلول ${celladdress} معتبر نیست")]
        public const string InvalidCellValue = "InvalidCellValue";
        /// <summary>
        /// Says consolidated cell ${CellAddress} is not valid; the next code covers the same
        /// problem in the first row.
        /// </summary>
        [Description("سلول تلفیقی ${CellAddress} معتبر نیست")]
        public const string InvalidConsolidatedCell = "InvalidConsolidatedCell";
        [Description("سلول تلفیقی ${CellAddress} در سطر اول معتبر نیست")]
        public const string InvalidConsolidatedCellInFirstRow = "InvalidConsolidatedCellInFirstRow";
        /// <summary>
        /// Says the custom report information is not valid.
        /// </summary>
        [Description("اطلاعات گزارش سفارشی معتبر نیست")]
        public const string InvalidCustomReportInfo = "InvalidCustomReportInfo";
        [Description("قالب اطلاعات گزارش سفارشی در ردیف ${{Index}} معتبر نیست")]
        public const string InvalidCustomReportInfoFormat = "InvalidCustomReportInfoFormat";
        /// <summary>
        /// Says the formula is not valid. The codes after it give specific reasons: a loop, a loop
        /// through a group value, a loop through parent nodes, or an overlap.
        /// </summary>
        [Description("فرمول معتبر نیست")]
        public const string InvalidFormula = "InvalidFormula";
        /// <summary>
        /// Covers formulas that refer back to themselves, e.g. A1 uses B1 while B1 uses A1.
        /// </summary>
        [Description("فرمول به دلیل ایجاد حلقه معتبر نیست")]
        public const string InvalidFormulaDueToLoop = "InvalidFormulaDueToLoop";
        [Description("فرمول به دلیل ایجاد حلقه با مقدار گروه معتبر نیست")]
        public const string InvalidFormulaDueToLoopByGroupValue = "InvalidFormulaDueToLoopByGroupValue";
        [Description("فرمول به دلیل ایجاد حلقه با گره های والد معتبر نیست")]
        public const string InvalidFormulaDueToLoopByParents = "InvalidFormulaDueToLoopByParents";
        [Description("فرمول به دلیل تداخل معتبر نیست")]
        public const string InvalidFormulaIntersection = "InvalidFormulaIntersection";
        /// <summary>
        /// Says the chosen page range is not valid and names the page through ${PageNumber}.
        /// </summary>
        [Description("محدوده صفحات انتخاب شده معتبر نیست (صفحه ${PageNumber})")]
        public const string InvalidSelectedRangeForPages = "InvalidSelectedRangeForPages";
        /// <summary>
        /// Says the substitute node is not valid because of its account type.
        /// </summary>
        [Description("گره جایگزین به دلیل ماهیت حساب معتبر نیست")]
        public const string InvalidSubstituteNodeDueToAccountType = "InvalidSubstituteNodeDueToAccountType";
        /// <summary>
        /// Says the value of ${RequiredField} is not valid. NoValueForRequiredField uses the same
        /// key for a value that is missing.
        /// </summary>
        [Description("مقدار فیلد ${RequiredField} معتبر نیست")]
        public const string InvalidValueForField = "InvalidValueForField";
        /// <summary>
        /// Its ${Key} key is the same text as Variables.Key at the end of this class. It reports an
        /// invalid value for that setting.
        /// </summary>
        [Description("مقدار وارد شده برای تنظیم ${Key} معتبر نیست")]
        public const string InvalidValueForSecurityItem = "InvalidValueForSecurityItem";
        /// <summary>
        /// Says only the root company may edit forms.
        /// </summary>
        [Description("فقط شرکت ریشه می تواند فرم ها را ویرایش کند")]
        public const string JustRootCompanyCanManipulateForms = "JustRootCompanyCanManipulateForms";
        /// <summary>
        /// Says the last name has the wrong length; the next code requires it to be written in
        /// Persian.
        /// </summary>
        [Description("طول نام خانوادگی صحیح نیست")]
        public const string LastNameLengthIssue = "LastNameLengthIssue";
        [Description("نام خانوادگی باید فارسی باشد")]
        public const string LastNameMustBePersian = "LastNameMustBePersian";
        /// <summary>
        /// Says the left-side column of the condition was not found; RightSideColumnNotFound is its
        /// counterpart.
        /// </summary>
        [Description("ستون سمت چپ شرط یافت نشد")]
        public const string LeftSideColumnNotFound = "LeftSideColumnNotFound";
        /// <summary>
        /// Says there are fewer columns than the table has; MoreDynamicColumns covers the opposite
        /// case.
        /// </summary>
        [Description("تعداد ستون ها کمتر از ستون های جدول است")]
        public const string LessDynamicColumns = "LessDynamicColumns";
        /// <summary>
        /// Says the uploaded pdf file is empty.
        /// </summary>
        [Description("فایل pdf بارگذاری شده خالی است")]
        public const string LoadPdfEmptyFileError = "LoadPdfEmptyFileError";
        [Description("محل باید فارسی باشد")]
        public const string LocationMustBePersian = "LocationMustBePersian";
        /// <summary>
        /// Says the value of cell ${CellAddress} creates a loop; the next code covers a loop
        /// through linked cells.
        /// </summary>
        [Description("مقدار سلول ${CellAddress} حلقه ایجاد می کند")]
        public const string LoopInCellValue = "LoopInCellValue";
        [Description("سلول های مرتبط ${CellAddress} حلقه ایجاد می کنند")]
        public const string LoopInLinkedCells = "LoopInLinkedCells";
        /// <summary>
        /// Says the main company cannot change because of consolidation.
        /// </summary>
        [Description("شرکت اصلی به دلیل تلفیق قابل تغییر نیست")]
        public const string MainCompanyCantChangeDueToConsolidation = "MainCompanyCantChangeDueToConsolidation";
        /// <summary>
        /// Uses numbered keys ${1} and ${2}, for the tree and the count of unmapped codes, instead
        /// of named keys.
        /// </summary>
        [Description("نگاشت درختواره ${1} کامل نیست (تعداد کدهای نگاشت نشده: ${2})")]
        public const string MappingIsNotCompleteOnTree = "MappingIsNotCompleteOnTree";
        /// <summary>
        /// Says merged cells were found in sort region ${TableRegion}.
        /// </summary>
        [Description("سلول های ادغام شده در ناحیه مرتب سازی ${TableRegion} یافت شد")]
        public const string MergedCellsFoundInSortRegion = "MergedCellsFoundInSortRegion";
        /// <summary>
        /// Says ${Count} mismatches were found in automatic node mapping.
        /// </summary>
        [Description("${Count} عدم تطابق در نگاشت خودکار گره ها یافت شد")]
        public const string MismatchFoundInAutoNodeMapping = "MismatchFoundInAutoNodeMapping";
        /// <summary>
        /// Its key is the Persian word for code, not Code; NoMatchedBalanceDataForRule uses the
        /// same Persian key.
        /// </summary>
        [Description("بخشی از کد ${کد} مطابقت ندارد")]
        public const string MismatchSubstring = "MismatchSubstring";
        /// <summary>
        /// Says balance code ${Code} was not found, using the English key, unlike the previous
        /// code.
        /// </summary>
        [Description("کد تراز ${Code} یافت نشد")]
        public const string MissingBalanceCode = "MissingBalanceCode";
        /// <summary>
        /// Says the mobile number must be numeric; the next code covers a number that is wrong in
        /// general.
        /// </summary>
        [Description("شماره همراه باید عددی باشد")]
        public const string MobileMustBeNumeric = "MobileMustBeNumeric";
        [Description("شماره همراه صحیح نیست")]
        public const string MobileNotCorrect = "MobileNotCorrect";
        /// <summary>
        /// Says the money format is not acceptable; the next code reports it for row ${item}.
        /// </summary>
        [Description("قالب داده مالی قابل قبول نیست")]
        public const string MoneyFormatNotAcceptable = "MoneyFormatNotAcceptable";
        [Description("قالب داده مالی در ردیف ${item} صحیح نیست")]
        public const string MoneyFormatNotCorrect = "MoneyFormatNotCorrect";
        [Description("تعداد ستون ها بیشتر از ستون های جدول است")]
        public const string MoreDynamicColumns = "MoreDynamicColumns";
        /// <summary>
        /// Says the national identity number is not correct.
        /// </summary>
        [Description("کد ملی صحیح نیست")]
        public const string NationalIdentityNotCorrect = "NationalIdentityNotCorrect";
        /// <summary>
        /// Forbids setting a new password equal to the current one.
        /// </summary>
        [Description("رمز عبور جدید نباید با رمز عبور فعلی یکسان باشد")]
        public const string NewPasswordSameAsCurrentPassword = "NewPasswordSameAsCurrentPassword";
        /// <summary>
        /// Says there is no adjustment document whose confirmation state can change; the next code
        /// says the same for its state type.
        /// </summary>
        [Description("سند تعدیلی برای تغییر وضعیت تایید وجود ندارد")]
        public const string NoAdjustmentToChangeConfirmationState = "NoAdjustmentToChangeConfirmationState";
        [Description("سند تعدیلی برای تغییر وضعیت وجود ندارد")]
        public const string NoAdjustmentToChangeStateType = "NoAdjustmentToChangeStateType";
        /// <summary>
        /// Says no code was selected for mapping. The mapping codes that follow cover a blocked
        /// change and a node that has no mapping.
        /// </summary>
        [Description("کدی برای نگاشت انتخاب نشده است")]
        public const string NoCodeIsSelectedToMap = "NoCodeIsSelectedToMap";
        [Description("تغییر نگاشت امکان پذیر نیست")]
        public const string NoMappingChangeIsPossible = "NoMappingChangeIsPossible";
        [Description("روی گره انتخاب شده نگاشتی وجود ندارد")]
        public const string NoMappingOnSelectedNode = "NoMappingOnSelectedNode";
        [Description("الگوی نگاشتی برای کد ${$Code$} در کاربرگ ${$SheetName$} یافت نشد")]
        public const string NoMappingTemplateFound = "NoMappingTemplateFound";
        /// <summary>
        /// Says no balance data matches the rule for the code held under the Persian code key.
        /// </summary>
        [Description("داده تراز منطبق با قانون برای کد ${کد} یافت نشد")]
        public const string NoMatchedBalanceDataForRule = "NoMatchedBalanceDataForRule";
        /// <summary>
        /// Says no node was selected for mapping, the node-side counterpart of
        /// NoCodeIsSelectedToMap.
        /// </summary>
        [Description("گره ای برای نگاشت انتخاب نشده است")]
        public const string NoNodeIsSelectedToMap = "NoNodeIsSelectedToMap";
        /// <summary>
        /// Says there is no node to import; the next codes cover no page selected and no related
        /// node to import.
        /// </summary>
        [Description("گره ای برای بارگذاری وجود ندارد")]
        public const string NoNodeToImport = "NoNodeToImport";
        [Description("صفحه ای انتخاب نشده است")]
        public const string NoPageHasBeenSelected = "NoPageHasBeenSelected";
        [Description("گره مرتبطی برای بارگذاری وجود ندارد")]
        public const string NoRelatedNodeToImport = "NoRelatedNodeToImport";
        /// <summary>
        /// Says no unmapped balance data was found.
        /// </summary>
        [Description("داده تراز نگاشت نشده ای یافت نشد")]
        public const string NoUnmappedBalanceDataWasFound = "NoUnmappedBalanceDataWasFound";
        /// <summary>
        /// Says no value was entered for required field ${RequiredField}.
        /// </summary>
        [Description("مقداری برای فیلد الزامی ${RequiredField} وارد نشده است")]
        public const string NoValueForRequiredField = "NoValueForRequiredField";
        /// <summary>
        /// Says the node already has substitute ${Substitute_Existing_NodeName}; the next code
        /// covers a node that is already a substitute itself.
        /// </summary>
        [Description("گره از قبل جایگزین ${Substitute_Existing_NodeName} دارد")]
        public const string NodeAlreadyHasSubstitute = "NodeAlreadyHasSubstitute";
        [Description("گره از قبل جایگزین گره ${Substitute_Existing_NodeName} است")]
        public const string NodeAlreadyIsSubstitute = "NodeAlreadyIsSubstitute";
        /// <summary>
        /// Says the node was not found in the financial period.
        /// </summary>
        [Description("گره در دوره مالی یافت نشد")]
        public const string NodeNotFoundInPeriod = "NodeNotFoundInPeriod";
        /// <summary>
        /// Says no node with code ${InvalidOperand} exists in ${TitleFieldName}.
        /// </summary>
        [Description("گره ای با کد ${InvalidOperand} در ${TitleFieldName} وجود ندارد")]
        public const string NodeWithRequestedCodeIsNotExisted = "NodeWithRequestedCodeIsNotExisted";
        /// <summary>
        /// Requires the nodes in cell ${CellAddress} to be all textual or all non-textual, never a
        /// mix.
        /// </summary>
        [Description("گره های سلول ${CellAddress} باید همگی متنی یا همگی غیرمتنی باشند")]
        public const string NodesInCellMustBeTextualOrNonTextual = "NodesInCellMustBeTextualOrNonTextual";
        /// <summary>
        /// Requires the nodes in cell ${CellAddress} to be mapping nodes.
        /// </summary>
        [Description("گره های سلول ${CellAddress} باید گره های نگاشت باشند")]
        public const string NodesInReportContentMustBeMappingNodes = "NodesInReportContentMustBeMappingNodes";
        /// <summary>
        /// Unlike most codes, the value is not just the name: it carries a {0} slot after a colon.
        /// The description also uses {0} rather than a ${key} placeholder.
        /// </summary>
        [Description("خطای تعریف نشده ای با کد {0} رخ داد")]
        public const string NonDefinedErrorWithCode = "NonDefinedErrorWithCode: {0}";
        /// <summary>
        /// Says the value in row ${row} has a non-digit character; the next code says the same of
        /// the code in that row.
        /// </summary>
        [Description("مقدار ردیف ${row} دارای کاراکتر غیرعددی است")]
        public const string NonDigitCharacterInValue = "NonDigitCharacterInValue";
        [Description("کد ردیف ${row} دارای کاراکتر غیرعددی است")]
        public const string NonDigitIsInCode = "NonDigitIsInCode";
        /// <summary>
        /// Says not all nodes of the period have a structure name.
        /// </summary>
        [Description("همه گره های دوره مالی نام ساختار ندارند")]
        public const string NotAllPeriodNodesHaveStructureName = "NotAllPeriodNodesHaveStructureName";
        /// <summary>
        /// Says the cell value ${MessageBind} in table ${TableTitle} is not equal.
        /// </summary>
        [Description("مقدار سلول ${MessageBind} در جدول ${TableTitle} برابر نیست")]
        public const string NotEqualCellValue = "NotEqualCellValue";
        /// <summary>
        /// Says the expense-center table has an empty code; RepeatedCodeInExpenseCenterTable covers
        /// a repeated one.
        /// </summary>
        [Description("جدول مراکز هزینه دارای کد خالی است")]
        public const string NullCodeInExpenseCenterTable = "NullCodeInExpenseCenterTable";
        /// <summary>
        /// The value is just the token {0}. The description calls it a parameter default-value key
        /// for a period or a table, so it is a key rather than an error.
        /// </summary>
        [Description("کلید مقدار پیش فرض پارامتر برای دوره یا جدول {0}")]
        public const string NumToken = "{0}";
        /// <summary>
        /// Forbids a node from having two parents.
        /// </summary>
        [Description("یک گره نمی تواند دو والد داشته باشد")]
        public const string OneNodeCannotHaveTwoParent = "OneNodeCannotHaveTwoParent";
        /// <summary>
        /// Uses numbered keys ${0} and ${1}, for the balance file and the code, to say a rule has
        /// been applied.
        /// </summary>
        [Description("یک قانون روی فایل تراز ${0} برای کد ${1} اعمال شده است")]
        public const string OneRuleHasBeenApplied = "OneRuleHasBeenApplied";
        /// <summary>
        /// Says an open period cannot be archived; PeriodCantBeArchivedDueToSubmission covers a
        /// submitted one.
        /// </summary>
        [Description("دوره مالی باز قابل بایگانی نیست")]
        public const string OpenPeriodCantBeArchived = "OpenPeriodCantBeArchived";
        /// <summary>
        /// Says the value in row ${row} is out of the allowed range.
        /// </summary>
        [Description("مقدار ردیف ${row} خارج از محدوده مجاز است")]
        public const string OutOfRangeValue = "OutOfRangeValue";
        /// <summary>
        /// Says a node's numeric value in row ${row} exceeds the limit.
        /// </summary>
        [Description("مقدار عددی گره در ردیف ${row} بیش از حد مجاز است")]
        public const string OverflowNumeralNodeValue = "OverflowNumeralNodeValue";
        /// <summary>
        /// Says the parameter file type is not acceptable.
        /// </summary>
        [Description("نوع فایل پارامتر قابل قبول نیست")]
        public const string ParameterFileTypeIsNotAcceptable = "ParameterFileTypeIsNotAcceptable";
        /// <summary>
        /// Says the password and its confirmation do not match. The next two codes cover length and
        /// suitable characters.
        /// </summary>
        [Description("رمز عبور و تکرار آن یکسان نیستند")]
        public const string PasswordAndConfirmNotSame = "PasswordAndConfirmNotSame";
        [Description("طول رمز عبور صحیح نیست")]
        public const string PasswordLengthNotCorrect = "PasswordLengthNotCorrect";
        [Description("رمز عبور باید شامل حروف مناسب باشد")]
        public const string PasswordMustBeContainsSuitableLetters = "PasswordMustBeContainsSuitableLetters";
        /// <summary>
        /// Says the pattern is not correct.
        /// </summary>
        [Description("الگو صحیح نیست")]
        public const string PatternNotCorrect = "PatternNotCorrect";
        /// <summary>
        /// Says an unforeseen error occurred while producing the pdf; the next code covers a
        /// cancellation caused by cell binding.
        /// </summary>
        [Description("خطای پیش بینی نشده در تولید فایل pdf")]
        public const string PdfGeneratingUnhandledException = "PdfGeneratingUnhandledException";
        [Description("تولید فایل pdf به دلیل خطا در اتصال سلول ها لغو شد")]
        public const string PdfGenerationCanceledDueToCellBindError = "PdfGenerationCanceledDueToCellBindError";
        /// <summary>
        /// Says the financial period already exists.
        /// </summary>
        [Description("دوره مالی از قبل وجود دارد")]
        public const string PeriodAlreadyExists = "PeriodAlreadyExists";
        [Description("دوره مالی ارسال شده قابل بایگانی نیست")]
        public const string PeriodCantBeArchivedDueToSubmission = "PeriodCantBeArchivedDueToSubmission";
        /// <summary>
        /// Says the period cannot be closed because of ${AdjustingCategories}.
        /// </summary>
        [Description("دوره مالی به دلیل ${AdjustingCategories} قابل بستن نیست")]
        public const string PeriodCantBeClosed = "PeriodCantBeClosed";
        /// <summary>
        /// Blocks disabling a closed period; the next code blocks disabling a submitted one.
        /// </summary>
        [Description("دوره مالی بسته شده قابل غیرفعال شدن نیست")]
        public const string PeriodCantBeDisabledDueToClosed = "PeriodCantBeDisabledDueToClosed";
        [Description("دوره مالی ارسال شده قابل غیرفعال شدن نیست")]
        public const string PeriodCantBeDisabledDueToSubmission = "PeriodCantBeDisabledDueToSubmission";
        /// <summary>
        /// Says the period cannot be submitted; the next code adds the reason, unmapped nodes in
        /// the trees named by ${treesName}.
        /// </summary>
        [Description("دوره مالی قابل ارسال نیست")]
        public const string PeriodCantBeSubmitted = "PeriodCantBeSubmitted";
        [Description("دوره مالی به دلیل وجود گره های نگاشت نشده در درختواره های ${treesName} قابل ارسال نیست")]
        public const string PeriodCantBeSubmittedDueToUnmappedNode = "PeriodCantBeSubmittedDueToUnmappedNode";
        /// <summary>
        /// Says the phone number has the wrong length; the next code requires it to be numeric.
        /// </summary>
        [Description("طول شماره تلفن صحیح نیست")]
        public const string PhoneLengthNotCorrect = "PhoneLengthNotCorrect";
        [Description("شماره تلفن باید عددی باشد")]
        public const string PhoneMustBeNumeric = "PhoneMustBeNumeric";
        /// <summary>
        /// Says saving the magazine pdf failed.
        /// </summary>
        [Description("خطا در ذخیره فایل pdf مجله")]
        public const string PostSaveMagazinePdfError = "PostSaveMagazinePdfError";
        /// <summary>
        /// Says there was a problem generating the code.
        /// </summary>
        [Description("مشکل در تولید کد")]
        public const string ProblemInGeneratingCode = "ProblemInGeneratingCode";
        /// <summary>
        /// Says a problem occurred applying consolidation. The next two codes cover rolling it back
        /// and running a connection.
        /// </summary>
        [Description("مشکلی در اعمال تلفیق رخ داد")]
        public const string ProblemOccuredInApplyingConsolidation = "ProblemOccuredInApplyingConsolidation";
        [Description("مشکلی در بازگردانی تلفیق رخ داد")]
        public const string ProblemOccuredInRollbackConsolidation = "ProblemOccuredInRollbackConsolidation";
        [Description("مشکلی در اجرای ارتباط رخ داد")]
        public const string ProblemOccuredInRunningConnection = "ProblemOccuredInRunningConnection";
        /// <summary>
        /// Says the requested record was not found.
        /// </summary>
        [Description("رکورد مورد نظر یافت نشد")]
        public const string RecordNotFound = "RecordNotFound";
        /// <summary>
        /// Says a referenced period cannot be deleted; the next code says a rejected period cannot
        /// change.
        /// </summary>
        [Description("دوره مالی مورد ارجاع قابل حذف نیست")]
        public const string ReferencedPeriodDeleteFailed = "ReferencedPeriodDeleteFailed";
        [Description("دوره مالی برگشت شده قابل تغییر نیست")]
        public const string RejectedPeriodCantBeChanged = "RejectedPeriodCantBeChanged";
        /// <summary>
        /// Covers a repeated balance-sheet title. The Repeated codes that follow cover codes,
        /// column names, periods, folders, node codes and scheme names.
        /// </summary>
        [Description("عنوان فایل تراز تکراری است")]
        public const string RepeatedBalanceSheetTitle = "RepeatedBalanceSheetTitle";
        [Description("کد تکراری یافت شد")]
        public const string RepeatedCodeFound = "RepeatedCodeFound";
        [Description("جدول مراکز هزینه دارای کد تکراری است")]
        public const string RepeatedCodeInExpenseCenterTable = "RepeatedCodeInExpenseCenterTable";
        [Description("نام ستون تکراری است")]
        public const string RepeatedColumnName = "RepeatedColumnName";
        /// <summary>
        /// Names the repeated comparative period through ${periodTitle}, with a lower-case p.
        /// </summary>
        [Description("دوره مقایسه ای ${periodTitle} تکراری است")]
        public const string RepeatedComparativePeriod = "RepeatedComparativePeriod";
        /// <summary>
        /// Names the repeated folder through ${FolderName}.
        /// </summary>
        [Description("نام پوشه ${FolderName} تکراری است")]
        public const string RepeatedFolderName = "RepeatedFolderName";
        [Description("کد گره تکراری است")]
        public const string RepeatedNodeCode = "RepeatedNodeCode";
        [Description("نام ساختار تکراری است")]
        public const string RepeatedSchemeName = "RepeatedSchemeName";
        /// <summary>
        /// Says an adjustment item code is repeated.
        /// </summary>
        [Description("کد بند سند تعدیل تکراری است")]
        public const string RepetitiveAdjustmentItemCode = "RepetitiveAdjustmentItemCode";
        /// <summary>
        /// Says the content of table template ${Repport} is empty, using the same double-p key as
        /// ErrorInCalculatingReportTemplate.
        /// </summary>
        [Description("محتوای قالب جدول ${Repport} خالی است")]
        public const string ReportTemplateContentIsNull = "ReportTemplateContentIsNull";
        /// <summary>
        /// Makes choosing a balance-sheet file mandatory. Among the Required codes, each states one
        /// mandatory input, and only RequiredColumnName has a placeholder (${item}).
        /// </summary>
        [Description("انتخاب فایل تراز الزامی است")]
        public const string RequireBalanceSheetId = "RequireBalanceSheetId";
        [Description("انتخاب نوع دسترسی الزامی است")]
        public const string RequiredAccessType = "RequiredAccessType";
        [Description("انتخاب ماهیت حساب الزامی است")]
        public const string RequiredAccountType = "RequiredAccountType";
        [Description("انتخاب سند تعدیل الزامی است")]
        public const string RequiredAdjustment = "RequiredAdjustment";
        [Description("کد سند تعدیل الزامی است")]
        public const string RequiredAdjustmentCode = "RequiredAdjustmentCode";
        [Description("انتخاب وضعیت حسابرسی الزامی است")]
        public const string RequiredAuditState = "RequiredAuditState";
        [Description("فرمول پایه الزامی است")]
        public const string RequiredBaseFormula = "RequiredBaseFormula";
        [Description("قالب داده منطقی الزامی است")]
        public const string RequiredBoolFormat = "RequiredBoolFormat";
        [Description("مقدار محاسبه الزامی است")]
        public const string RequiredCalculationValue = "RequiredCalculationValue";
        [Description("انتخاب نحوه محاسبه جریان وجوه نقد الزامی است")]
        public const string RequiredCashFlowCalculation = "RequiredCashFlowCalculation";
        /// <summary>
        /// Says the column name in row ${item} is mandatory; it is the one Required code with a
        /// placeholder.
        /// </summary>
        [Description("نام ستون ردیف ${item} الزامی است")]
        public const string RequiredColumnName = "RequiredColumnName";
        [Description("شماره ستون الزامی است")]
        public const string RequiredColumnNumber = "RequiredColumnNumber";
        [Description("انتخاب درختواره ستون الزامی است")]
        public const string RequiredColumnTreeId = "RequiredColumnTreeId";
        [Description("تعداد ستون ها الزامی است")]
        public const string RequiredColumnsCount = "RequiredColumnsCount";
        [Description("انتخاب شرکت والد الزامی است")]
        public const string RequiredCompanyParent = "RequiredCompanyParent";
        [Description("انتخاب وضعیت شرکت الزامی است")]
        public const string RequiredCompanyStateType = "RequiredCompanyStateType";
        [Description("انتخاب نوع شرکت الزامی است")]
        public const string RequiredCompanyType = "RequiredCompanyType";
        [Description("رشته اتصال الزامی است")]
        public const string RequiredConnectionString = "RequiredConnectionString";
        [Description("تاریخ ایجاد الزامی است")]
        public const string RequiredCreatedDate = "RequiredCreatedDate";
        [Description("انتخاب نوع ارز الزامی است")]
        public const string RequiredCurrencyType = "RequiredCurrencyType";
        [Description("قالب تاریخ الزامی است")]
        public const string RequiredDateFormat = "RequiredDateFormat";
        [Description("تاریخ تحصیل الزامی است")]
        public const string RequiredDateOfAcquisition = "RequiredDateOfAcquisition";
        [Description("مقدار گره مقصد الزامی است")]
        public const string RequiredDestNodeValue = "RequiredDestNodeValue";
        [Description("شرط مقصد الزامی است")]
        public const string RequiredDestinationCondition = "RequiredDestinationCondition";
        [Description("انتخاب جدول مقصد الزامی است")]
        public const string RequiredDestinationTable = "RequiredDestinationTable";
        [Description("انتخاب جدول مقصد روال الزامی است")]
        public const string RequiredDocumentDestinationTable = "RequiredDocumentDestinationTable";
        [Description("تاریخ اثر روال الزامی است")]
        public const string RequiredDocumentEffectiveDate = "RequiredDocumentEffectiveDate";
        [Description("انتخاب جدول هزینه روال الزامی است")]
        public const string RequiredDocumentExpenseTable = "RequiredDocumentExpenseTable";
        [Description("انتخاب جدول مبدا روال الزامی است")]
        public const string RequiredDocumentSourceTable = "RequiredDocumentSourceTable";
        [Description("مشخصات روال الزامی است")]
        public const string RequiredDynamicDocumentProperties = "RequiredDynamicDocumentProperties";
        [Description("انتخاب نوع روال الزامی است")]
        public const string RequiredDynamicDocumentType = "RequiredDynamicDocumentType";
        /// <summary>
        /// Despite the Required prefix, the message demands that the right side of the condition be
        /// empty.
        /// </summary>
        [Description("سمت راست شرط باید خالی باشد")]
        public const string RequiredEmptyRightPhrase = "RequiredEmptyRightPhrase";
        [Description("قالب مجموعه الزامی است")]
        public const string RequiredEnumFormat = "RequiredEnumFormat";
        [Description("نام الزامی است")]
        public const string RequiredFirstName = "RequiredFirstName";
        [Description("نوع داده پارامتر فرم الزامی است")]
        public const string RequiredFormParameterDataType = "RequiredFormParameterDataType";
        [Description("عنوان پارامتر فرم الزامی است")]
        public const string RequiredFormParameterTitle = "RequiredFormParameterTitle";
        [Description("عنوان فرم الزامی است")]
        public const string RequiredFormTitle = "RequiredFormTitle";
        [Description("انتخاب دوره مالی گروه الزامی است")]
        public const string RequiredGroupPeriod = "RequiredGroupPeriod";
        [Description("فرمول حالت نادرست الزامی است")]
        public const string RequiredIfFalseFormula = "RequiredIfFalseFormula";
        [Description("فرمول حالت درست الزامی است")]
        public const string RequiredIfTrueFormula = "RequiredIfTrueFormula";
        /// <summary>
        /// Says only a node is allowed; it is a restriction despite the Required prefix.
        /// </summary>
        [Description("فقط گره مجاز است")]
        public const string RequiredJustNode = "RequiredJustNode";
        [Description("نام خانوادگی الزامی است")]
        public const string RequiredLastName = "RequiredLastName";
        [Description("سمت چپ شرط الزامی است")]
        public const string RequiredLeftSidePhrase = "RequiredLeftSidePhrase";
        [Description("عنوان مجله الزامی است")]
        public const string RequiredMagazineTitle = "RequiredMagazineTitle";
        [Description("انتخاب مجله برای ارسال الزامی است")]
        public const string RequiredMagazineToSubmit = "RequiredMagazineToSubmit";
        [Description("انتخاب شرکت اصلی الزامی است")]
        public const string RequiredMainCompany = "RequiredMainCompany";
        [Description("نام ماژول الزامی است")]
        public const string RequiredModuleName = "RequiredModuleName";
        [Description("قالب داده مالی الزامی است")]
        public const string RequiredMoneyFormat = "RequiredMoneyFormat";
        [Description("کد ملی الزامی است")]
        public const string RequiredNationalIdentity = "RequiredNationalIdentity";
        [Description("انتخاب گره الزامی است")]
        public const string RequiredNodeId = "RequiredNodeId";
        [Description("انتخاب نوع گره الزامی است")]
        public const string RequiredNodeType = "RequiredNodeType";
        /// <summary>
        /// Says no operator may be chosen, the opposite of RequiredOperator right after it.
        /// </summary>
        [Description("عملگر نباید انتخاب شود")]
        public const string RequiredNoneOperator = "RequiredNoneOperator";
        [Description("انتخاب عملگر الزامی است")]
        public const string RequiredOperator = "RequiredOperator";
        [Description("رمز عبور الزامی است")]
        public const string RequiredPassword = "RequiredPassword";
        [Description("الگو الزامی است")]
        public const string RequiredPattern = "RequiredPattern";
        [Description("انتخاب دوره مالی الزامی است")]
        public const string RequiredPeriodId = "RequiredPeriodId";
        [Description("انتخاب وضعیت دوره مالی الزامی است")]
        public const string RequiredPeriodState = "RequiredPeriodState";
        [Description("انتخاب نوع دوره مالی الزامی است")]
        public const string RequiredPeriodType = "RequiredPeriodType";
        [Description("انتخاب مجوزها الزامی است")]
        public const string RequiredPermissionList = "RequiredPermissionList";
        [Description("پرس و جو الزامی است")]
        public const string RequiredQuery = "RequiredQuery";
        [Description("سمت راست شرط الزامی است")]
        public const string RequiredRightSidePhrase = "RequiredRightSidePhrase";
        [Description("شماره سطر الزامی است")]
        public const string RequiredRowNumber = "RequiredRowNumber";
        [Description("تعداد سطرها الزامی است")]
        public const string RequiredRowsCount = "RequiredRowsCount";
        [Description("فرمول های مبدا الزامی است")]
        public const string RequiredSourceFormulas = "RequiredSourceFormulas";
        [Description("انتخاب جدول مبدا الزامی است")]
        public const string RequiredSourceTable = "RequiredSourceTable";
        [Description("تاریخ شروع الزامی است")]
        public const string RequiredStartDate = "RequiredStartDate";
        [Description("فیلدهای ساختار جدول الزامی است")]
        public const string RequiredTableSchemeField = "RequiredTableSchemeField";
        [Description("نام ساختار جدول الزامی است")]
        public const string RequiredTableSchemeName = "RequiredTableSchemeName";
        [Description("انتخاب ماهیت حساب قالب جدول الزامی است")]
        public const string RequiredTableTemplateAccountType = "RequiredTableTemplateAccountType";
        [Description("شناسه قالب جدول الزامی است")]
        public const string RequiredTableTemplateId = "RequiredTableTemplateId";
        [Description("انتخاب نوع قالب جدول الزامی است")]
        public const string RequiredTableTemplateType = "RequiredTableTemplateType";
        [Description("زمان پایان الزامی است")]
        public const string RequiredTimeEnd = "RequiredTimeEnd";
        [Description("عنوان الزامی است")]
        public const string RequiredTitle = "RequiredTitle";
        [Description("کد درختواره الزامی است")]
        public const string RequiredTreeCode = "RequiredTreeCode";
        [Description("انتخاب درختواره الزامی است")]
        public const string RequiredTreeId = "RequiredTreeId";
        [Description("نام درختواره الزامی است")]
        public const string RequiredTreeName = "RequiredTreeName";
        [Description("انتخاب نوع درختواره الزامی است")]
        public const string RequiredTreeType = "RequiredTreeType";
        [Description("نام کاربری الزامی است")]
        public const string RequiredUserName = "RequiredUserName";
        /// <summary>
        /// Says the right column's type does not fit the left column's type. The RightSide codes
        /// that follow check the right side against the left-side kind.
        /// </summary>
        [Description("نوع ستون سمت راست با نوع ستون سمت چپ سازگار نیست")]
        public const string RightColumnTypeNotMatchWithLeftColumnType = "RightColumnTypeNotMatchWithLeftColumnType";
        /// <summary>
        /// Says the right-hand list items contain illegal characters; the next two codes require
        /// them to be Gregorian or Persian dates.
        /// </summary>
        [Description("گزینه های فهرست سمت راست دارای کاراکتر غیرمجاز است")]
        public const string RightListItemHasIllegalCharacters = "RightListItemHasIllegalCharacters";
        [Description("گزینه های فهرست سمت راست باید تاریخ میلادی باشند")]
        public const string RightListItemMustBeGregorianDate = "RightListItemMustBeGregorianDate";
        [Description("گزینه های فهرست سمت راست باید تاریخ شمسی باشند")]
        public const string RightListItemMustBePersianDate = "RightListItemMustBePersianDate";
        [Description("ستون سمت راست شرط یافت نشد")]
        public const string RightSideColumnNotFound = "RightSideColumnNotFound";
        /// <summary>
        /// Covers a left side that is a Gregorian date; the next code is for a Persian-date left
        /// side.
        /// </summary>
        [Description("تاریخ سمت راست با تاریخ میلادی سمت چپ سازگار نیست")]
        public const string RightSideDateNotMatchWithLeftSideGregorianDate = "RightSideDateNotMatchWithLeftSideGregorianDate";
        [Description("تاریخ سمت راست با تاریخ شمسی سمت چپ سازگار نیست")]
        public const string RightSideDateNotMatchWithLeftSidePersianDate = "RightSideDateNotMatchWithLeftSidePersianDate";
        [Description("قالب سمت راست شرط صحیح نیست")]
        public const string RightSideFormatNotCorrect = "RightSideFormatNotCorrect";
        [Description("فرمول سمت راست شرط معتبر نیست")]
        public const string RightSideFormulaIsInvalid = "RightSideFormulaIsInvalid";
        /// <summary>
        /// Requires each right-side item to be an integer. The next two codes require a number and
        /// an amount.
        /// </summary>
        [Description("گزینه سمت راست باید عدد صحیح باشد")]
        public const string RightSideItemMustBeInteger = "RightSideItemMustBeInteger";
        [Description("گزینه سمت راست باید عدد باشد")]
        public const string RightSideItemMustBeNumber = "RightSideItemMustBeNumber";
        [Description("گزینه سمت راست باید مبلغ باشد")]
        public const string RightSideItemMustBePrice = "RightSideItemMustBePrice";
        /// <summary>
        /// Says the right side of the condition is not a valid pattern.
        /// </summary>
        [Description("سمت راست شرط الگوی معتبری نیست")]
        public const string RightSidePhraseIsNotValidPattern = "RightSidePhraseIsNotValidPattern";
        /// <summary>
        /// Requires the right-side value to be a Gregorian date. The following codes cover whole
        /// numbers, numbers, Persian dates and amounts.
        /// </summary>
        [Description("مقدار سمت راست باید تاریخ میلادی باشد")]
        public const string RightSideValueMustBeGregorianDate = "RightSideValueMustBeGregorianDate";
        [Description("مقدار سمت راست باید عدد صحیح باشد")]
        public const string RightSideValueMustBeInt = "RightSideValueMustBeInt";
        [Description("مقدار سمت راست باید عدد باشد")]
        public const string RightSideValueMustBeNumber = "RightSideValueMustBeNumber";
        [Description("مقدار سمت راست باید تاریخ شمسی باشد")]
        public const string RightSideValueMustBePersianDate = "RightSideValueMustBePersianDate";
        [Description("مقدار سمت راست باید مبلغ باشد")]
        public const string RightSideValueMustBePrice = "RightSideValueMustBePrice";
        /// <summary>
        /// Says the right value must fit the boolean format ${BoolFormat}.
        /// </summary>
        [Description("مقدار سمت راست باید با قالب داده منطقی ${BoolFormat} سازگار باشد")]
        public const string RightValueMustBeCompatibleWithBoolFormat = "RightValueMustBeCompatibleWithBoolFormat";
        /// <summary>
        /// Forbids the root company from having a parent; the next code says its state cannot
        /// change.
        /// </summary>
        [Description("شرکت ریشه نمی تواند والد داشته باشد")]
        public const string RootCompanyCantHaveParent = "RootCompanyCantHaveParent";
        [Description("وضعیت شرکت ریشه قابل تغییر نیست")]
        public const string RootCompanyStateTypeCantChange = "RootCompanyStateTypeCantChange";
        /// <summary>
        /// Says a row number cannot be zero, while the next code covers numbers out of range.
        /// </summary>
        [Description("شماره سطر نمی تواند صفر باشد")]
        public const string RowNumberCantBeZero = "RowNumberCantBeZero";
        [Description("شماره سطر خارج از محدوده مجاز است")]
        public const string RowNumberOutOfRange = "RowNumberOutOfRange";
        /// <summary>
        /// Requires a merged-row count above zero in cell ${celladdress}, mirroring the colspan
        /// rule.
        /// </summary>
        [Description("تعداد سطرهای ادغام شده در سلول ${celladdress} باید بزرگتر از صفر باشد")]
        public const string RowSpanMustBeGreaterThenZero = "RowSpanMustBeGreaterThenZero";
        /// <summary>
        /// Says the rows cannot be empty.
        /// </summary>
        [Description("سطرها نمی توانند خالی باشند")]
        public const string RowsCantBeEmpty = "RowsCantBeEmpty";
        /// <summary>
        /// Says applying the rule failed because of the mapping result;
        /// RuleRollbackFailedDueToMappingResult covers rolling it back.
        /// </summary>
        [Description("اعمال قانون به دلیل نتیجه نگاشت ناموفق بود")]
        public const string RuleApplyFailedDueToMappingResult = "RuleApplyFailedDueToMappingResult";
        /// <summary>
        /// Says a rule cannot be empty.
        /// </summary>
        [Description("قانون نمی تواند خالی باشد")]
        public const string RuleCantBeEmpty = "RuleCantBeEmpty";
        /// <summary>
        /// Says the rule has been applied on balance file ${0}, using a numbered key.
        /// </summary>
        [Description("قانون روی فایل تراز ${0} اعمال شده است")]
        public const string RuleHasBeenAppliedOnSheet = "RuleHasBeenAppliedOnSheet";
        /// <summary>
        /// Says the rule is not acceptable.
        /// </summary>
        [Description("قانون قابل قبول نیست")]
        public const string RuleIsNotAcceptable = "RuleIsNotAcceptable";
        [Description("بازگردانی قانون به دلیل نتیجه نگاشت ناموفق بود")]
        public const string RuleRollbackFailedDueToMappingResult = "RuleRollbackFailedDueToMappingResult";
        /// <summary>
        /// Says the rules have not been applied.
        /// </summary>
        [Description("قوانین اعمال نشده اند")]
        public const string RulesHaveNotBeenApplied = "RulesHaveNotBeenApplied";
        /// <summary>
        /// Says there was an error saving the file.
        /// </summary>
        [Description("خطا در ذخیره فایل")]
        public const string SaveFileError = "SaveFileError";
        /// <summary>
        /// Says scheme column ${col} needs a data format.
        /// </summary>
        [Description("ستون ${col} ساختار نیاز به قالب داده دارد")]
        public const string SchemeColumnNeedsDataFormat = "SchemeColumnNeedsDataFormat";
        /// <summary>
        /// Requires a scheme file of at least two rows, so a one-row file fails.
        /// </summary>
        [Description("فایل ساختار باید حداقل دو سطر داشته باشد")]
        public const string SchemeFileShouldHaveAtLeastTwoRows = "SchemeFileShouldHaveAtLeastTwoRows";
        /// <summary>
        /// Says the selected pages are not in the correct format.
        /// </summary>
        [Description("قالب صفحات انتخاب شده صحیح نیست")]
        public const string SelectedPagesAreNotInCorrectFormat = "SelectedPagesAreNotInCorrectFormat";
        /// <summary>
        /// Says the selected period item cannot be removed.
        /// </summary>
        [Description("مورد انتخاب شده دوره مالی قابل حذف نیست")]
        public const string SelectedPeriodItemIsNotRemovable = "SelectedPeriodItemIsNotRemovable";
        /// <summary>
        /// Requires at least one company to be selected.
        /// </summary>
        [Description("باید حداقل یک شرکت انتخاب شود")]
        public const string ShouldSelectSomeCompany = "ShouldSelectSomeCompany";
        /// <summary>
        /// Names the missing file through ${name}.
        /// </summary>
        [Description("فایل ${name} یافت نشد")]
        public const string SpecificFileNotFound = "SpecificFileNotFound";
        /// <summary>
        /// Requires the code column to be the first selected column. With the next codes, the
        /// select list must run code, title, debit, credit.
        /// </summary>
        [Description("ستون کد باید اولین ستون انتخاب شده باشد")]
        public const string SqlSelectedCodeColumnNotAtFirst = "SqlSelectedCodeColumnNotAtFirst";
        /// <summary>
        /// Says the selected columns are not complete.
        /// </summary>
        [Description("ستون های انتخاب شده کامل نیستند")]
        public const string SqlSelectedColumnsNotComplete = "SqlSelectedColumnsNotComplete";
        /// <summary>
        /// Requires the credit column in fourth place.
        /// </summary>
        [Description("ستون بستانکار باید چهارمین ستون انتخاب شده باشد")]
        public const string SqlSelectedCreditorColumnNotAtForth = "SqlSelectedCreditorColumnNotAtForth";
        /// <summary>
        /// Requires the debit column in third place.
        /// </summary>
        [Description("ستون بدهکار باید سومین ستون انتخاب شده باشد")]
        public const string SqlSelectedDebtorColumnNotAtThird = "SqlSelectedDebtorColumnNotAtThird";
        /// <summary>
        /// Requires the title column in second place.
        /// </summary>
        [Description("ستون عنوان باید دومین ستون انتخاب شده باشد")]
        public const string SqlSelectedTitleColumnNotAtSecond = "SqlSelectedTitleColumnNotAtSecond";
        /// <summary>
        /// Says a submitted period cannot be opened; the next code says it cannot be deleted.
        /// </summary>
        [Description("دوره مالی ارسال شده قابل باز شدن نیست")]
        public const string SubmittedPeriodCantBeOpen = "SubmittedPeriodCantBeOpen";
        [Description("دوره مالی ارسال شده قابل حذف نیست")]
        public const string SubmittedPeriodDeleteFailed = "SubmittedPeriodDeleteFailed";
        /// <summary>
        /// Says part of the destination key in ${QueryPart} is not valid.
        /// </summary>
        [Description("بخشی از کلید مقصد در ${QueryPart} معتبر نیست")]
        public const string SubstringOfDestinationKeyIsInvalid = "SubstringOfDestinationKeyIsInvalid";
        /// <summary>
        /// Requires the sum function in cell ${Address} to work on a numeric column.
        /// </summary>
        [Description("تابع جمع در سلول ${Address} باید روی ستون عددی باشد")]
        public const string SumFunctionMustBeOnNumeralColumn = "SumFunctionMustBeOnNumeralColumn";
        /// <summary>
        /// Blocks archiving a table used in an aggregation routine. There are six archive variants
        /// but only five delete variants, because the connection variant is archive-only.
        /// </summary>
        [Description("جدول به دلیل استفاده در روال تجمیع قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToAggregationDocument = "TableCantBeArchivedDueToAggregationDocument";
        [Description("جدول به دلیل استفاده در روال تسهیم قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToApportionmentDocument = "TableCantBeArchivedDueToApportionmentDocument";
        [Description("جدول به دلیل استفاده در روال ستونی قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToColumnDocument = "TableCantBeArchivedDueToColumnDocument";
        [Description("جدول به دلیل استفاده در روال محاسباتی قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToComputationalDocument = "TableCantBeArchivedDueToComputationalDocument";
        /// <summary>
        /// The one archive variant with a placeholder; it names the connection through
        /// ${ConnectionName}.
        /// </summary>
        [Description("جدول به دلیل استفاده در ارتباط ${ConnectionName} قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToConnection = "TableCantBeArchivedDueToConnection";
        [Description("جدول به دلیل استفاده در روال حذف هزینه قابل بایگانی نیست")]
        public const string TableCantBeArchivedDueToDeleteCostDocument = "TableCantBeArchivedDueToDeleteCostDocument";
        /// <summary>
        /// Blocks deleting a table used in an aggregation routine. The delete variants that follow
        /// repeat the archive ones except for the connection.
        /// </summary>
        [Description("جدول به دلیل استفاده در روال تجمیع قابل حذف نیست")]
        public const string TableCantBeDeletedDueToAggregationDocument = "TableCantBeDeletedDueToAggregationDocument";
        [Description("جدول به دلیل استفاده در روال تسهیم قابل حذف نیست")]
        public const string TableCantBeDeletedDueToApportionmentDocument = "TableCantBeDeletedDueToApportionmentDocument";
        [Description("جدول به دلیل استفاده در روال ستونی قابل حذف نیست")]
        public const string TableCantBeDeletedDueToColumnDocument = "TableCantBeDeletedDueToColumnDocument";
        [Description("جدول به دلیل استفاده در روال محاسباتی قابل حذف نیست")]
        public const string TableCantBeDeletedDueToComputationalDocument = "TableCantBeDeletedDueToComputationalDocument";
        [Description("جدول به دلیل استفاده در روال حذف هزینه قابل حذف نیست")]
        public const string TableCantBeDeletedDueToDeleteCostDocument = "TableCantBeDeletedDueToDeleteCostDocument";
        /// <summary>
        /// Says the table is used in report ${Title}.
        /// </summary>
        [Description("جدول در گزارش ${Title} استفاده شده است")]
        public const string TableIsUsedInReport = "TableIsUsedInReport";
        /// <summary>
        /// Says the table has more rows than allowed.
        /// </summary>
        [Description("تعداد سطرهای جدول بیش از حد مجاز است")]
        public const string TableHasMoreThanAcceptedRowsCount = "TableHasMoreThanAcceptedRowsCount";
        /// <summary>
        /// Says the template is locked; the next code says it is not locked.
        /// </summary>
        [Description("قالب قفل شده است")]
        public const string TemplateIsLocked = "TemplateIsLocked";
        [Description("قالب قفل نشده است")]
        public const string TemplateIsNotLocked = "TemplateIsNotLocked";
        /// <summary>
        /// Names the template that uses this one as a link reference through a lower-case ${title}.
        /// </summary>
        [Description("قالب به عنوان مرجع پیوند در ${title} استفاده شده است")]
        public const string TemplateIsUsedAsReferenceOfLink = "TemplateIsUsedAsReferenceOfLink";
        /// <summary>
        /// Names the page by ${PageNumber} and the magazine by ${FinancialStatementTitle}; the
        /// message calls it a magazine.
        /// </summary>
        [Description("قالب در صفحه ${PageNumber} مجله ${FinancialStatementTitle} استفاده شده است")]
        public const string TemplateIsUsedInFinancialStatement = "TemplateIsUsedInFinancialStatement";
        /// <summary>
        /// Says the magazine values have not been set.
        /// </summary>
        [Description("مقادیر مجله تعیین نشده اند")]
        public const string TheFinancialStatementValuesAreNotSet = "TheFinancialStatementValuesAreNotSet";
        /// <summary>
        /// Says an instance of this connection is already running.
        /// </summary>
        [Description("نمونه ای از این ارتباط در حال اجراست")]
        public const string ThereIsARunningInstanceOfConnection = "ThereIsARunningInstanceOfConnection";
        /// <summary>
        /// Allows one closing item per node. The next code allows one balancing item per adjustment
        /// document.
        /// </summary>
        [Description("از قبل یک بند بستن حساب روی این گره وجود دارد")]
        public const string ThereIsAlreadyOneBalanceAdjustmentItemOnNode = "ThereIsAlreadyOneBalanceAdjustmentItemOnNode";
        [Description("از قبل یک بند بالانس در این سند تعدیل وجود دارد")]
        public const string ThereIsAlreadyOneVarianceAdjustmentItemInAdjustment = "ThereIsAlreadyOneVarianceAdjustmentItemInAdjustment";
        /// <summary>
        /// Says the title is longer than allowed.
        /// </summary>
        [Description("طول عنوان بیش از حد مجاز است")]
        public const string TitleLength = "TitleLength";
        /// <summary>
        /// Says the value in row ${row} has too many characters.
        /// </summary>
        [Description("تعداد کاراکترهای مقدار ردیف ${row} بیش از حد مجاز است")]
        public const string TooCharactersInValue = "TooCharactersInValue";
        /// <summary>
        /// Says the number of indexed fields exceeds ${MaximumIndexes}.
        /// </summary>
        [Description("تعداد فیلدهای شاخص بیش از حد مجاز (${MaximumIndexes}) است")]
        public const string TooMuchIndexed = "TooMuchIndexed";
        /// <summary>
        /// Requires cell ${CellAddress} to take its nodes from only one tree.
        /// </summary>
        [Description("سلول ${CellAddress} باید فقط از یک درختواره باشد")]
        public const string TreeInReportContentMustBeOne = "TreeInReportContentMustBeOne";
        /// <summary>
        /// Says the tree cannot be exported.
        /// </summary>
        [Description("امکان خروجی گرفتن از درختواره وجود ندارد")]
        public const string TreeIsNotExportable = "TreeIsNotExportable";
        /// <summary>
        /// Says the tree name is not correct; the next code says a tree with the same name already
        /// exists.
        /// </summary>
        [Description("نام درختواره صحیح نیست")]
        public const string TreeNameIsIncorrect = "TreeNameIsIncorrect";
        [Description("درختواره ای با نام مشابه از قبل وجود دارد")]
        public const string TreeWithSameNameAlreadyExisted = "TreeWithSameNameAlreadyExisted";
        /// <summary>
        /// Lists, through ${TreeNames}, the trees that have no mapping result.
        /// </summary>
        [Description("درختواره های ${TreeNames} نتیجه نگاشت ندارند")]
        public const string TreesWithoutMappingResultWereFound = "TreesWithoutMappingResultWereFound";
        /// <summary>
        /// Says the sign for an index at ${row} and ${col} is not acceptable.
        /// </summary>
        [Description("علامت غیرقابل قبول برای شاخص در سطر ${row} و ستون ${col}")]
        public const string UnAcceptableSignForIndex = "UnAcceptableSignForIndex";
        /// <summary>
        /// Says the data type is unknown.
        /// </summary>
        [Description("نوع داده ناشناخته است")]
        public const string UnKnownDataType = "UnKnownDataType";
        /// <summary>
        /// Says system node ${NodeName} cannot be deleted.
        /// </summary>
        [Description("گره سیستمی ${NodeName} قابل حذف نیست")]
        public const string UnableTiDeleteSystematicNodes = "UnableTiDeleteSystematicNodes";
        /// <summary>
        /// Says the pattern cannot change because of children; the next code says it cannot change
        /// because of a code-generation error.
        /// </summary>
        [Description("الگو به دلیل داشتن زیرمجموعه قابل تغییر نیست")]
        public const string UnableToChangePatternDueToChildren = "UnableToChangePatternDueToChildren";
        [Description("الگو به دلیل خطا در تولید کد قابل تغییر نیست")]
        public const string UnableToChangePatternDueToGeneratingError = "UnableToChangePatternDueToGeneratingError";
        /// <summary>
        /// Takes three keys: TitleFieldName for the item, TitleFieldName2 for its document, and
        /// TitlesFieldName for the document that blocks the change.
        /// </summary>
        [Description("وضعیت بند ${TitleFieldName} در سند ${TitleFieldName2} به دلیل سند ${TitlesFieldName} قابل تغییر نیست")]
        public const string UnableToChangeStateTypeOfBalanceItem = "UnableToChangeStateTypeOfBalanceItem";
        /// <summary>
        /// Lists reasons a node cannot become a branch. This one names the node and its adjustment
        /// item through ${Node} and ${Value}.
        /// </summary>
        [Description("گره ${Node} به دلیل داشتن بند سند تعدیل ${Value} قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToAdjustmentItem = "UnableToChangeToBranchDueToAdjustmentItem";
        /// <summary>
        /// Blocks turning the node into a branch because of consolidation; unlike the neighbouring
        /// codes, it has no ${Node}.
        /// </summary>
        [Description("گره به دلیل تلفیق قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToConsolidation = "UnableToChangeToBranchDueToConsolidation";
        [Description("گره ${Node} به دلیل داشتن فرمول قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToFormula = "UnableToChangeToBranchDueToFormula";
        [Description("گره ${Node} به دلیل داشتن نگاشت قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToMapping = "UnableToChangeToBranchDueToMapping";
        [Description("گره ${Node} به دلیل استفاده در قانون نگاشت قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToMappingRule = "UnableToChangeToBranchDueToMappingRule";
        /// <summary>
        /// Names ${Company} and ${Period}, not the node, when the node is a mapping destination.
        /// </summary>
        [Description("گره به دلیل مقصد نگاشت بودن در شرکت ${Company} دوره ${Period} قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToNodeMappingDestination = "UnableToChangeToBranchDueToNodeMappingDestination";
        [Description("گره ${Node} به دلیل مبدا نگاشت بودن قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToNodeMappingSource = "UnableToChangeToBranchDueToNodeMappingSource";
        [Description("گره ${Node} به دلیل داشتن مقدار قابل تبدیل به شاخه نیست")]
        public const string UnableToChangeToBranchDueToValue = "UnableToChangeToBranchDueToValue";
        /// <summary>
        /// Blocks turning node ${Node} into a leaf because it has children; the next code blocks it
        /// because of consolidation.
        /// </summary>
        [Description("گره ${Node} به دلیل داشتن زیرمجموعه قابل تبدیل به برگ نیست")]
        public const string UnableToChangeToLeafDueToChildren = "UnableToChangeToLeafDueToChildren";
        [Description("گره به دلیل تلفیق قابل تبدیل به برگ نیست")]
        public const string UnableToChangeToLeafDueToConsolidation = "UnableToChangeToLeafDueToConsolidation";
        /// <summary>
        /// Its ${ReportCells} key is the same text as Constants.ReportCells. It says the listed
        /// textual cells cannot be compared.
        /// </summary>
        [Description("امکان مقایسه سلول های متنی ${ReportCells} وجود ندارد")]
        public const string UnableToCompareTextualCells = "UnableToCompareTextualCells";
        /// <summary>
        /// Blocks copying consolidation node ${NodeName} without its children.
        /// </summary>
        [Description("امکان کپی گره تلفیقی ${NodeName} بدون زیرمجموعه وجود ندارد")]
        public const string UnableToCopyConsolidationNodeWithoutChildren = "UnableToCopyConsolidationNodeWithoutChildren";
        /// <summary>
        /// Blocks copying nodes because of repeated codes ${DuplicateCodes} in company
        /// ${CompanyName}.
        /// </summary>
        [Description("امکان کپی گره ها به دلیل کدهای تکراری ${DuplicateCodes} در شرکت ${CompanyName} وجود ندارد")]
        public const string UnableToCopyNodesDueToRepeatedCodes = "UnableToCopyNodesDueToRepeatedCodes";
        [Description("امکان کپی گره تلفیقی بدون والد ${NodeName} وجود ندارد")]
        public const string UnableToCopyOrphanConsolidationNode = "UnableToCopyOrphanConsolidationNode";
        /// <summary>
        /// Forbids copying a period's data into the same period.
        /// </summary>
        [Description("امکان کپی اطلاعات دوره مالی به خودش وجود ندارد")]
        public const string UnableToCopyPeriodDataToItSelf = "UnableToCopyPeriodDataToItSelf";
        [Description("امکان کپی به گره تلفیقی وجود ندارد")]
        public const string UnableToCopyToConsolidationNode = "UnableToCopyToConsolidationNode";
        /// <summary>
        /// Blocks cutting a consolidation node; the next two codes block cutting because of a
        /// consolidated period or a mapping result.
        /// </summary>
        [Description("امکان برش گره تلفیقی وجود ندارد")]
        public const string UnableToCutConsolidationNode = "UnableToCutConsolidationNode";
        [Description("امکان برش به دلیل تلفیق دوره مالی وجود ندارد")]
        public const string UnableToCutDueToConsolidatedPeriod = "UnableToCutDueToConsolidatedPeriod";
        [Description("امکان برش به دلیل نتیجه نگاشت وجود ندارد")]
        public const string UnableToCutDueToMappingResult = "UnableToCutDueToMappingResult";
        /// <summary>
        /// Says the adjustment item code cannot be deleted.
        /// </summary>
        [Description("کد بند سند تعدیل قابل حذف نیست")]
        public const string UnableToDeleteAdjustmentItemCode = "UnableToDeleteAdjustmentItemCode";
        /// <summary>
        /// Blocks deleting consolidation node ${NodeName} while it is bound to ${CompanyName} in
        /// ${PeriodName}.
        /// </summary>
        [Description("گره تلفیقی ${NodeName} به دلیل اتصال به شرکت ${CompanyName} در دوره ${PeriodName} قابل حذف نیست")]
        public const string UnableToDeleteBoundConsolidationNode = "UnableToDeleteBoundConsolidationNode";
        [Description("شرکت به دلیل استفاده در دوره های مالی زیرمجموعه قابل حذف نیست")]
        public const string UnableToDeleteCompanyDueToDescendentPeriodUse = "UnableToDeleteCompanyDueToDescendentPeriodUse";
        [Description("گره تلفیقی به دلیل وابستگی شرکت ${Company} قابل حذف نیست")]
        public const string UnableToDeleteConsolidationNodeDueToDependency = "UnableToDeleteConsolidationNodeDueToDependency";
        /// <summary>
        /// Says a form that holds data cannot be deleted.
        /// </summary>
        [Description("فرم به دلیل داشتن داده قابل حذف نیست")]
        public const string UnableToDeleteFormDueToData = "UnableToDeleteFormDueToData";
        /// <summary>
        /// Blocks deleting ${NodeName} because of a dependency in ${CompanyName}.
        /// </summary>
        [Description("گره ${NodeName} به دلیل وابستگی در شرکت ${CompanyName} قابل حذف نیست")]
        public const string UnableToDeleteNodeDueToDependency = "UnableToDeleteNodeDueToDependency";
        [Description("گره تلفیقی بدون والد ${NodeName} قابل حذف نیست")]
        public const string UnableToDeleteOrphanConsolidationNode = "UnableToDeleteOrphanConsolidationNode";
        /// <summary>
        /// Differs from the previous code by saying the orphan consolidation node sits in the root.
        /// </summary>
        [Description("گره تلفیقی بدون والد ${NodeName} در ریشه قابل حذف نیست")]
        public const string UnableToDeleteOrphanConsolidationNodeInRoot = "UnableToDeleteOrphanConsolidationNodeInRoot";
        /// <summary>
        /// Its ${LockPropertyName} key is the same text as Constants.LockPropertyName, naming what
        /// holds the lock that blocks deleting the template.
        /// </summary>
        [Description("قالب جدول به دلیل قفل بودن توسط ${LockPropertyName} قابل حذف نیست")]
        public const string UnableToDeleteReportTemplateDueToLock = "UnableToDeleteReportTemplateDueToLock";
        /// <summary>
        /// Says adjustment document ${Title} cannot be disabled because it is confirmed.
        /// </summary>
        [Description("سند تعدیل ${Title} به دلیل تایید شدن قابل غیرفعال شدن نیست")]
        public const string UnableToDisableAdjustmentDueToConfirmation = "UnableToDisableAdjustmentDueToConfirmation";
        /// <summary>
        /// Blocks editing the state because adjustment ${TitlesFieldName} is confirmed. The next
        /// two codes cover a disabled and an ineffective document.
        /// </summary>
        [Description("وضعیت به دلیل تایید سند تعدیل ${TitlesFieldName} قابل ویرایش نیست")]
        public const string UnableToEditStateDueToConfirmedAdjustment = "UnableToEditStateDueToConfirmedAdjustment";
        [Description("وضعیت به دلیل غیرفعال بودن سند تعدیل ${TitlesFieldName} قابل ویرایش نیست")]
        public const string UnableToEditStateDueToDisabledAdjustment = "UnableToEditStateDueToDisabledAdjustment";
        [Description("وضعیت به دلیل بلااثر بودن سند تعدیل ${TitlesFieldName} قابل ویرایش نیست")]
        public const string UnableToEditStateDueToIneffectiveAdjustment = "UnableToEditStateDueToIneffectiveAdjustment";
        /// <summary>
        /// Blocks pasting onto a consolidation node. The next codes block pasting onto a leaf or
        /// onto the old parent.
        /// </summary>
        [Description("امکان چسباندن روی گره تلفیقی وجود ندارد")]
        public const string UnableToPasteOnConsolidationNode = "UnableToPasteOnConsolidationNode";
        [Description("امکان چسباندن روی برگ وجود ندارد")]
        public const string UnableToPasteOnLeaf = "UnableToPasteOnLeaf";
        [Description("امکان چسباندن روی والد قبلی وجود ندارد")]
        public const string UnableToPasteOnOldParent = "UnableToPasteOnOldParent";
        /// <summary>
        /// Blocks a reset because the branch is not included in consolidation; the next code blocks
        /// it because the tree is not a mapping tree.
        /// </summary>
        [Description("امکان بازنشانی به دلیل مشمول تلفیق نبودن شاخه وجود ندارد")]
        public const string UnableToResetDueToNonConsolidationBranch = "UnableToResetDueToNonConsolidationBranch";
        [Description("امکان بازنشانی به دلیل نوع درختواره غیر نگاشت وجود ندارد")]
        public const string UnableToResetDueToNonMappingTreeType = "UnableToResetDueToNonMappingTreeType";
        /// <summary>
        /// Says no more profiles can be saved.
        /// </summary>
        [Description("امکان ذخیره پروفایل های بیشتر وجود ندارد")]
        public const string UnableToSaveMoreProfiles = "UnableToSaveMoreProfiles";
        /// <summary>
        /// Says the report content cannot be saved because of the lock held by ${LockPropertyName}.
        /// </summary>
        [Description("محتوای گزارش به دلیل قفل بودن توسط ${LockPropertyName} قابل ذخیره نیست")]
        public const string UnableToSaveReportContentDueToLock = "UnableToSaveReportContentDueToLock";
        /// <summary>
        /// Blocks saving balance-sheet data in an archived period. The next two codes cover closed
        /// and disabled periods, the same three states that cannot be comparative.
        /// </summary>
        [Description("امکان ثبت اطلاعات تراز در دوره مالی بایگانی شده وجود ندارد")]
        public const string UnableToSetBalanceSheetDataInArchivedPeriod = "UnableToSetBalanceSheetDataInArchivedPeriod";
        [Description("امکان ثبت اطلاعات تراز در دوره مالی بسته شده وجود ندارد")]
        public const string UnableToSetBalanceSheetDataInClosedPeriod = "UnableToSetBalanceSheetDataInClosedPeriod";
        [Description("امکان ثبت اطلاعات تراز در دوره مالی غیرفعال وجود ندارد")]
        public const string UnableToSetBalanceSheetDataInDisabledPeriod = "UnableToSetBalanceSheetDataInDisabledPeriod";
        /// <summary>
        /// Says mapping is not possible because of node expansion.
        /// </summary>
        [Description("امکان نگاشت به دلیل توسعه گره وجود ندارد")]
        public const string UnableToSetMappingDueTopExpansion = "UnableToSetMappingDueTopExpansion";
        /// <summary>
        /// Names node ${Node} and missing parent ${FolderName}. The UnableToSync codes that follow
        /// each give one reason a sync step cannot run.
        /// </summary>
        [Description("امکان همگام سازی افزودن گره ${Node} به دلیل نبود والد ${FolderName} وجود ندارد")]
        public const string UnableToSyncAddDueToMissedParent = "UnableToSyncAddDueToMissedParent";
        [Description("امکان همگام سازی افزودن گره ${Node} در ${FolderName} به دلیل گره تلفیقی بدون والد وجود ندارد")]
        public const string UnableToSyncAddDueToOrphanConsolidateNode = "UnableToSyncAddDueToOrphanConsolidateNode";
        [Description("امکان همگام سازی افزودن گره ${Node} به دلیل کد تکراری وجود ندارد")]
        public const string UnableToSyncAddDueToRepeatedCode = "UnableToSyncAddDueToRepeatedCode";
        /// <summary>
        /// Uses ${NodeName}, where the other sync-add codes use ${Node}.
        /// </summary>
        [Description("امکان همگام سازی کد گره ${NodeName} به دلیل کد تکراری وجود ندارد")]
        public const string UnableToSyncCodeDueToRepeatedCode = "UnableToSyncCodeDueToRepeatedCode";
        [Description("امکان همگام سازی حذف گره ${Node} به دلیل گره تلفیقی بدون والد وجود ندارد")]
        public const string UnableToSyncDeleteDueToOrphanConsolidateNode = "UnableToSyncDeleteDueToOrphanConsolidateNode";
        /// <summary>
        /// Blocks sync because of consolidation; the next code blocks it because of the mapping
        /// result.
        /// </summary>
        [Description("امکان همگام سازی به دلیل تلفیق وجود ندارد")]
        public const string UnableToSyncDueToConsolidation = "UnableToSyncDueToConsolidation";
        [Description("امکان همگام سازی به دلیل نتیجه نگاشت وجود ندارد")]
        public const string UnableToSyncDueToMappingResult = "UnableToSyncDueToMappingResult";
        [Description("امکان همگام سازی جابجایی گره ${NodeName} به دلیل نبود والد ${FolderName} وجود ندارد")]
        public const string UnableToSyncMoveDueToMissedParent = "UnableToSyncMoveDueToMissedParent";
        /// <summary>
        /// Says a field that holds data cannot be edited.
        /// </summary>
        [Description("فیلد به دلیل داشتن داده قابل ویرایش نیست")]
        public const string UnableToUpdateFieldDueToData = "UnableToUpdateFieldDueToData";
        /// <summary>
        /// Says an archived form cannot be edited or deleted.
        /// </summary>
        [Description("فرم بایگانی شده قابل ویرایش یا حذف نیست")]
        public const string UnableToUpdateOrDeleteArchivedForm = "UnableToUpdateOrDeleteArchivedForm";
        /// <summary>
        /// Names the ineffective item that blocks the state change through ${TitleFieldName}.
        /// </summary>
        [Description("وضعیت به دلیل بند بلااثر ${TitleFieldName} قابل تغییر نیست")]
        public const string UnableTocChangeStateTypeDueToIneffectiveItem = "UnableTocChangeStateTypeDueToIneffectiveItem";
        /// <summary>
        /// Says the date distance is not acceptable; the next code says the date group is not
        /// acceptable.
        /// </summary>
        [Description("فاصله تاریخ ها قابل قبول نیست")]
        public const string UnacceptableDateDistance = "UnacceptableDateDistance";
        [Description("گروه تاریخ قابل قبول نیست")]
        public const string UnacceptableDateGroup = "UnacceptableDateGroup";
        /// <summary>
        /// Says the file content is not acceptable; the next code says the file name is not
        /// acceptable.
        /// </summary>
        [Description("محتوای فایل قابل قبول نیست")]
        public const string UnacceptableFileContent = "UnacceptableFileContent";
        [Description("نام فایل قابل قبول نیست")]
        public const string UnacceptableFileName = "UnacceptableFileName";
        /// <summary>
        /// Shows the size limit through a lower-case ${count}.
        /// </summary>
        [Description("حجم فایل بیش از حد مجاز (${count}) است")]
        public const string UnacceptableFileSize = "UnacceptableFileSize";
        [Description("رمز عبور قابل قبول نیست. رمز عبور باید حداقل ${#MinCount} کاراکتر باشد")]
        public const string UnacceptablePassword = "UnacceptablePassword";
        /// <summary>
        /// Says sort region ${TableRegion} is not acceptable.
        /// </summary>
        [Description("ناحیه مرتب سازی ${TableRegion} قابل قبول نیست")]
        public const string UnacceptableSortRegion = "UnacceptableSortRegion";
        [Description("نام کاربری قابل قبول نیست")]
        public const string UnacceptableUserName = "UnacceptableUserName";
        /// <summary>
        /// Says node ${Node} of cell ${CellAddress} does not exist in the period. Both keys match
        /// names in Constants.
        /// </summary>
        [Description("گره ${Node} سلول ${CellAddress} در دوره مالی موجود نیست")]
        public const string UnavailableNodeInPeriod = "UnavailableNodeInPeriod";
        /// <summary>
        /// Says undetermined financial periods were found.
        /// </summary>
        [Description("دوره های مالی نامشخص یافت شد")]
        public const string UncertainPeriodsFound = "UncertainPeriodsFound";
        /// <summary>
        /// Says the column name is undefined. The next codes say the data type and the scheme are
        /// undefined.
        /// </summary>
        [Description("نام ستون تعریف نشده است")]
        public const string UndefinedColumnName = "UndefinedColumnName";
        [Description("نوع داده تعریف نشده است")]
        public const string UndefinedDataType = "UndefinedDataType";
        [Description("ساختار تعریف نشده است")]
        public const string UndefinedScheme = "UndefinedScheme";
        /// <summary>
        /// Says the destination table is unknown.
        /// </summary>
        [Description("جدول مقصد ناشناخته است")]
        public const string UnknownDestinationTable = "UnknownDestinationTable";
        [Description("خطای ناشناخته در وابستگی های گره")]
        public const string UnknownErrorInNodeDependencies = "UnknownErrorInNodeDependencies";
        /// <summary>
        /// Says an out-of-order comparative period was found in row ${row}.
        /// </summary>
        [Description("دوره مقایسه ای نامرتب در ردیف ${row} یافت شد")]
        public const string UnorderedComparativePeriodFound = "UnorderedComparativePeriodFound";
        /// <summary>
        /// Says primary field ${FieldName} cannot be edited, the edit counterpart of
        /// DeletePrimaryFieldsNotPossible.
        /// </summary>
        [Description("ویرایش فیلد اصلی ${FieldName} امکان پذیر نیست")]
        public const string UpdatePrimaryFieldsNotPossible = "UpdatePrimaryFieldsNotPossible";
        /// <summary>
        /// Says another company cannot edit the user. The next codes stop a user from disabling,
        /// resetting or unlocking their own account.
        /// </summary>
        [Description("کاربر توسط شرکت دیگر قابل ویرایش نیست")]
        public const string UserCantBeEditedByAnotherCompany = "UserCantBeEditedByAnotherCompany";
        [Description("کاربر نمی تواند خودش را غیرفعال کند")]
        public const string UserCantDisableItself = "UserCantDisableItself";
        [Description("کاربر نمی تواند رمز عبور خودش را بازنشانی کند")]
        public const string UserCantResetHisPassword = "UserCantResetHisPassword";
        [Description("کاربر نمی تواند حساب خودش را باز کند")]
        public const string UserCantUnlockItSelf = "UserCantUnlockItSelf";
        /// <summary>
        /// Says the user lacks permission to add nodes. The next codes cover editing nodes, setting
        /// values, default styles and preview options.
        /// </summary>
        [Description("کاربر مجوز افزودن گره را ندارد")]
        public const string UserDoesNotHavePermissionToAddNode = "UserDoesNotHavePermissionToAddNode";
        [Description("کاربر مجوز ویرایش گره را ندارد")]
        public const string UserDoesNotHavePermissionToEditNode = "UserDoesNotHavePermissionToEditNode";
        [Description("کاربر مجوز تعیین سبک پیش فرض مجله را ندارد")]
        public const string UserDoesNotHavePermissionToSetMagazineDefaultStyle = "UserDoesNotHavePermissionToSetMagazineDefaultStyle";
        [Description("کاربر مجوز مقداردهی گره را ندارد")]
        public const string UserDoesNotHavePermissionToSetNodeValue = "UserDoesNotHavePermissionToSetNodeValue";
        [Description("کاربر مجوز تعیین سبک پیش فرض قالب جدول را ندارد")]
        public const string UserDoesNotHavePermissionToSetTableTemplateDefaultStyle = "UserDoesNotHavePermissionToSetTableTemplateDefaultStyle";
        [Description("کاربر مجوز تعیین تنظیمات پیش نمایش قالب جدول را ندارد")]
        public const string UserDoesNotHavePermissionToSetTableTemplatePreviewOptions = "UserDoesNotHavePermissionToSetTableTemplatePreviewOptions";
        /// <summary>
        /// Requires the user name to contain suitable letters, like the password rule.
        /// </summary>
        [Description("نام کاربری باید شامل حروف مناسب باشد")]
        public const string UserNameMustBeContainsSuitableLetters = "UserNameMustBeContainsSuitableLetters";

        // Keys and values that callers put in ErrorMessage.KeyValues
        public static class Messages
        {
            /// <summary>
            /// Holds the key "ErrorField"; no description in this class contains the placeholder
            /// ${ErrorField}.
            /// </summary>
            public const string ERRORS_ON_WHICH_FIELD_CODE = "ErrorField";
            /// <summary>
            /// Holds a display word, the Persian for "condition", rather than a key name.
            /// </summary>
            public const string ERROR_ON_CONDITION = "شرط";
            /// <summary>
            /// Is the key behind the ${ErrorInfo} placeholder of AssignedFieldFormatMisMatch.
            /// </summary>
            public const string ERROR_INFO = "ErrorInfo";
        }

        /// <summary>
        /// Its only member, Key, is the same text as the ${Key} placeholder of
        /// InvalidValueForSecurityItem.
        /// </summary>
        public static class Variables
        {
            public const string Key = "Key";
        }
    }
}

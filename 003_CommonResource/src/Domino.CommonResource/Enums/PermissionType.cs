/*
 * Defines the permission codes as int values, each tagged with a section label through Description
 * and a Persian display name through ResourceEnumField; some are also marked with
 * AdministrativePermission. Codes are grouped by feature into numeric bands, for example 101–109
 * for users, 301–311 for financial periods, 2001–2012 for data tables and 2300–2310 for company
 * information. After the attributed codes comes an alphabetical block of alias names that reuse
 * existing values, mixed with a few new attributed codes numbered 2409–2458. Because several names
 * can share one value, the stored number identifies a permission, not the name used to write it.
 */
using System.ComponentModel;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming

namespace Domino.CommonResource.Enums
{
    /// <summary>
    /// The enum-level ResourceEnum attribute supplies the array name PermissionTypes. The
    /// underlying type is the default int, so every value declared here, the largest being 2458,
    /// fits without overflow.
    /// </summary>
    [ResourceEnum(ArrayName = "PermissionTypes")]
    public enum PermissionType
    {
        #region None

        /// <summary>
        /// None is 0, which is also the value of default(PermissionType) and of any unassigned
        /// field of this type. Unlike the feature codes below, it has no Description and no
        /// ResourceEnumField.
        /// </summary>
        None = 0,

        #endregion

        #region User

        /// <summary>
        /// Every user code in this region, 101 through 109, carries the same Description text. That
        /// text works as a section label shared by a whole feature, while FaName gives each member
        /// its own display text.
        /// </summary>
        [Description("کاربران")]
        [ResourceEnumField(FaName = "ایجاد کاربر")]
        UserPost = 101,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "حذف کاربر")]
        UserDelete = 102,

        /// <summary>
        /// AdministrativePermission is attached independently of the other attributes, and the
        /// order of attributes on a member has no effect. In this file it sits mostly on listing
        /// (FilterBy) codes and on every data-receiving connection code.
        /// </summary>
        [Description("کاربران")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده لیست کاربران")]
        UserFilterBy = 103,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "ویرایش مشخصات کاربر")]
        UserPut = 104,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "فعال/غیرفعال کردن کاربر")]
        UserPutStateType = 105,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "ویرایش مجوزهای دسترسی کاربر")]
        UserPostAccess = 106,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "تغییر رمز کاربران")]
        UserAdminResetPassword = 107,

        [Description("کاربران")]
        [ResourceEnumField(FaName = "باز کردن حساب کاربری مسدود")]
        UserUnlock = 108,

        /// <summary>
        /// C# accepts a duplicate literal value in an enum without error. A new user code set to a
        /// number already in use would therefore silently become an alias of that member instead of
        /// a distinct permission.
        /// </summary>
        [Description("کاربران")]
        [ResourceEnumField(FaName = "مشاهده پیام های سیستمی")]
        [AdministrativePermission]
        ReadAdministrativeMessages = 109,

        #endregion

        #region Company

        /// <summary>
        /// Company codes run from 201 to 207, and 206 is not assigned. Values need not be
        /// contiguous, so a code's position in its band does not indicate how many codes precede
        /// it.
        /// </summary>
        [Description("گروه ها")]
        [ResourceEnumField(FaName = "ایجاد گروه")]
        CompanyPost = 201,

        [Description("گروه ها")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده لیست گروه/ شرکت")]
        CompanyFilterBy = 202,

        [Description("گروه ها")]
        [ResourceEnumField(FaName = "ویرایش مشخصات گروه/ شرکت")]
        CompanyPut = 203,

        [Description("گروه ها")]
        [ResourceEnumField(FaName = "تغییر نوع گروه/ شرکت")]
        CompanyPutChangeType = 204,

        [Description("گروه ها")]
        [ResourceEnumField(FaName = "حذف گروه/ شرکت")]
        CompanyDelete = 205,

        /// <summary>
        /// CompanyPutStateType is 207, the highest company code. Its neighbour CompanyPut (203) is
        /// reused later by the alias CompanyModify.
        /// </summary>
        [Description("گروه ها")]
        [ResourceEnumField(FaName = "تغییر وضعیت گروه/ شرکت")]
        CompanyPutStateType = 207,

        #endregion

        #region Period

        /// <summary>
        /// Period codes occupy 301–311. Several later aliases resolve into this band:
        /// SetCompanyPriod, ViewPeriodHistory and ViewPeriodSummary all equal this 301.
        /// </summary>
        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "مشاهده لیست دوره های مالی")]
        [AdministrativePermission]
        PeriodFilterBy = 301,

        /// <summary>
        /// PeriodPost (302) is the target of three aliases further down: CopyPeriod,
        /// CreateRootPeriod and CreateSubPeriod. Any check for one of them is satisfied by the
        /// other names as well.
        /// </summary>
        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "ایجاد دوره مالی")]
        PeriodPost = 302,

        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "ویرایش مشخصات دوره مالی")]
        PeriodPut = 303,

        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "حذف دوره مالی")]
        PeriodDelete = 304,

        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "فعال/غیرفعال کردن دوره مالی")]
        PeriodPutStateType = 305,

        /// <summary>
        /// PeriodPutSubmit (306) is shared by three later aliases: ConsolidatedPeriod, GroupPeriod
        /// and OperatingPeriod.
        /// </summary>
        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "ارسال/بازگرداندن دوره مالی")]
        PeriodPutSubmit = 306,

        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "باز کردن/بستن دوره مالی")]
        PeriodPutClosed = 307,

        /// <summary>
        /// PeriodPutComparatives (310) is declared before 308 and 309. Each member here has an
        /// explicit number, so its source position has no effect on its value. Reordering members
        /// is harmless, but renumbering one changes what a stored value means.
        /// </summary>
        [Description("دوره های مالی")]
        [ResourceEnumField(FaName = "تنظیم دوره های مقایسه ای")]
        PeriodPutComparatives = 310,

        /// <summary>
        /// GroupPeriodFilterBy and GroupPeriodPutSubmit belong to the Period region and its 3xx
        /// band, but carry a different Description text from the other period codes. Grouping by
        /// Description therefore shows them as their own section.
        /// </summary>
        [Description("دوره های مالی ارسال شده به گروه")]
        [ResourceEnumField(FaName = "مشاهده لیست دوره های مالی")]
        GroupPeriodFilterBy = 308,
        [Description("دوره های مالی ارسال شده به گروه")]
        [ResourceEnumField(FaName = "تایید یا برگشت دوره مالی")]
        GroupPeriodPutSubmit = 309,
        
        /// <summary>
        /// PeriodArchive (311) has a later alias, ArchivePeriod, with the words reversed. Both
        /// names compare equal.
        /// </summary>
        [Description("دوره های مالی")] 
        [ResourceEnumField(FaName = "آرشیو دوره مالی")]
        PeriodArchive = 311,

        #endregion

        #region Tree

        /// <summary>
        /// Tree and node codes share the 5xx band and one Description. Values 509, 511 and 512 are
        /// not assigned, so the band jumps from 510 to 513. TreeFilterBy (501) is the target of
        /// five later aliases: GetTrees, ViewChartOption, ViewConsolidationTrees, ViewMappings and
        /// ViewTreeToolBox.
        /// </summary>
        [Description("درخت")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده لیست درخت ها")]
        TreeFilterBy = 501,

        [Description("درخت")]
        [ResourceEnumField(FaName = "ایجاد درخت")]
        TreePost = 502,

        [Description("درخت")]
        [ResourceEnumField(FaName = "ویرایش مشخصات درخت")]
        TreePut = 503,

        [Description("درخت")]
        [ResourceEnumField(FaName = "حذف درخت")]
        TreeDelete = 504,

        /// <summary>
        /// Node operations have no region or Description of their own; they sit in the Tree group.
        /// NodePost later gains the alias AddNode, and NodePut gains two, ChangeStructure and
        /// EditNode.
        /// </summary>
        [Description("درخت")]
        [ResourceEnumField(FaName = "ایجاد گره")]
        NodePost = 505,

        [Description("درخت")]
        [ResourceEnumField(FaName = "ویرایش گره")]
        NodePut = 506,

        [Description("درخت")]
        [ResourceEnumField(FaName = "تغییر نوع گره")]
        NodePutNodeType = 507,

        [Description("درخت")]
        [ResourceEnumField(FaName = "کپی و کات (انتقال) گره")]
        NodePaste = 508,

        [Description("درخت")]
        [ResourceEnumField(FaName = "حذف گره")]
        NodeDelete = 510,
        
        [Description("درخت")] 
        [ResourceEnumField(FaName = "دریافت خروجی اکسل درختواره")]
        TreeGetExcel = 513,
        
        /// <summary>
        /// TreeImportFile (514) is aliased later as SetValue.
        /// </summary>
        [Description("درخت")] 
        [ResourceEnumField(FaName = "مقداردهی برگ ها به صورت دستی یا بارگذاری فایل")]
        TreeImportFile = 514,

        [Description("درخت")] 
        [ResourceEnumField(FaName = "مشاهده درخت مرجع")]
        TreeDiffTrees = 515,
        [Description("درخت")]
        [ResourceEnumField(FaName = "همگام سازی تغییرات درختواره")]
        TreeSyncTrees = 516, 
        /// <summary>
        /// TreePutTreeSetting (517) is aliased later as HierarchyMapping, even though that name
        /// suggests the Mapping region. Only the value 517 decides what a check matches.
        /// </summary>
        [Description("درخت")] 
        [ResourceEnumField(FaName = "ویرایش تنظیمات درختواره")] 
        TreePutTreeSetting = 517,
        [Description("درخت")] 
        [ResourceEnumField(FaName = "بازگردانی شاخه های مشمول تلفیق به تنظمیات اولیه")] 
        TreeResetConsolidationBranch = 518, 

        #endregion

        #region Access

        /// <summary>
        /// Access codes run from 601 to 604. AccessFilterBy is reused by the alias Access_View at
        /// the start of the alias block.
        /// </summary>
        [Description("سمت ها")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده لیست سمت ها")]
        AccessFilterBy = 601,

        [Description("سمت ها")]
        [ResourceEnumField(FaName = "ایجاد سمت جدید")]
        AccessPost = 602,

        [Description("سمت ها")]
        [ResourceEnumField(FaName = "ویرایش مجوزها و مشخصات سمت")]
        AccessPut = 603,

        [Description("سمت ها")]
        [ResourceEnumField(FaName = "حذف سمت")]
        AccessDelete = 604,

        #endregion
        
        #region BalanceSheet

        /// <summary>
        /// Balance sheet file codes run from 701 to 704. BalanceSheetFilterBy (701) is the target
        /// of two later aliases, EditDataTable and ViewBalanceSheetOption.
        /// </summary>
        [Description("فایل تراز")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده لیست فایل تراز")]
        BalanceSheetFilterBy = 701,

        [Description("فایل تراز")]
        [ResourceEnumField(FaName = "بارگذاری فایل تراز")]
        BalanceSheetPost = 702,
        
        [Description("فایل تراز")] 
        [ResourceEnumField(FaName = "ویرایش مشخصات فایل تراز")]
        BalanceSheetPut = 703,

        [Description("فایل تراز")]
        [ResourceEnumField(FaName = "حذف فایل تراز")]
        BalanceSheetDelete = 704,

        #endregion

        #region Mapping

        /// <summary>
        /// BalanceSheetMapping takes 799, one below the 8xx band, although it sits in the Mapping
        /// region with the mapping Description. A range test of 800–899 for mapping codes would
        /// leave it out.
        /// </summary>
        [Description("نگاشت")]
        [ResourceEnumField(FaName = "نگاشت فایل تراز")]
        BalanceSheetMapping = 799,

        [Description("نگاشت")]
        [ResourceEnumField(FaName = "نگاشت درختواره")]
        TreeMapping = 800,

        /// <summary>
        /// In the Mapping region every value from 799 to 813 is used except 801. The declarations
        /// are out of numeric order: substitute-node codes 807–810 come before rule codes 803, 804,
        /// 811, 812, 806, 805 and 813.
        /// </summary>
        [Description("نگاشت")]
        [ResourceEnumField(FaName = "لغو/اعمال اثر فایل تراز")]
        MappingChangeMappingResult = 802,
        
        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "مشاهده حساب های مقابل")]
        MappingGetSubstituteNodes = 807,
        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "ایجاد حساب های مقابل")]
        MappingPostSubstituteNode = 808,
        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "ویرایش حساب های مقابل")]
        MappingPutSubstituteNode = 809,
        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "حذف حساب های مقابل")]
        MappingDeleteSubstituteNode = 810, 

        /// <summary>
        /// Mapping rule codes are interleaved by number with the substitute-node codes above. For
        /// example, MappingRuleFilterBy is 803, which falls between MappingChangeMappingResult
        /// (802) and MappingGetSubstituteNodes (807).
        /// </summary>
        [Description("نگاشت")]
        [ResourceEnumField(FaName = "مشاهده الگوهای نگاشت")]
        MappingRuleFilterBy = 803,

        [Description("نگاشت")]
        [ResourceEnumField(FaName = "ثبت الگوهای نگاشت")]
        MappingRulePost = 804,

        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "ویرایش الگوهای نگاشت")]
        MappingRulePut = 811,

        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "حذف الگوهای نگاشت")]
        MappingRuleDelete = 812,

        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "تغییر اولویت الگوهای نگاشت")]
        MappingRulePutPriority = 806,

        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "اجرای الگوهای نگاشت")]
        MappingRuleApply = 805,

        [Description("نگاشت")] 
        [ResourceEnumField(FaName = "بازگردانی الگوهای نگاشت")]
        MappingRuleRollback = 813,

        #endregion

        #region BalanceReport

        /// <summary>
        /// BalanceReportFilterBy (902) is declared before BalanceReportGetExcel (901). It is also
        /// reused by the very last alias, Worksheet_View.
        /// </summary>
        [Description("گزارش کاربرگ 6020")]
        [ResourceEnumField(FaName = "مشاهده کاربرگ")]
        [AdministrativePermission]
        BalanceReportFilterBy = 902,

        [Description("گزارش کاربرگ 6020")]
        [ResourceEnumField(FaName = "گزارش گیری")]
        BalanceReportGetExcel = 901,

        #endregion

        #region AdjustmentDocument

        /// <summary>
        /// Adjustment document codes fill 1101–1114 with no unused value. Copy (1113) and
        /// PutPriority (1114) are declared among the lower numbers rather than at the end.
        /// </summary>
        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "مشاهده لیست اسناد اصلاحی و طبقه بندی ")]
        [AdministrativePermission]
        AdjustmentDocumentFilterBy = 1101,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "ایجاد سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentPost = 1102,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "ویرایش سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentPut = 1103,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "حذف سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentDelete = 1104,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "کپی سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentCopy = 1113,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "تغییر اولویت سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentPutPriority = 1114,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = " فعال/غیرفعال کردن سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentPutStateType = 1105,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "تایید سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentPutConfirmationType = 1106,

        /// <summary>
        /// Item codes 1107–1112 are separate from the document-level codes. Holding a document code
        /// such as AdjustmentDocumentPut does not, by value, include the matching item code
        /// AdjustmentDocumentItemPut. ShowAdjustmentInfoOfCurrentPeriod later aliases this 1107.
        /// </summary>
        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "مشاهده لیست بندهای سند اصلاحی و طبقه بندی ")]
        AdjustmentDocumentItemFilterBy = 1107,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "ایجاد بندهای سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentItemPost = 1108,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "ویرایش بندهای سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentItemPut = 1109,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "حذف بندهای سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentItemDelete = 1110,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = "تغییر اولویت بندهای سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentItemPutPriority = 1111,

        [Description("اسناد اصلاحی و طبقه بندی")]
        [ResourceEnumField(FaName = " فعال/غیرفعال کردن بند سند اصلاحی و طبقه بندی")]
        AdjustmentDocumentItemPutStateType = 1112,

        #endregion

        #region Magazine

        /// <summary>
        /// Magazine codes fill 1201–1209. MagazineFilterBy (1201) is the target of three later
        /// aliases: Financial_Statement_View_FinDates, PreviewMagazine and
        /// Reporting_ViewCompaniesFinancialReports.
        /// </summary>
        [Description("مجله")]
        [ResourceEnumField(FaName = "مشاهده لیست مجله")]
        [AdministrativePermission]
        MagazineFilterBy = 1201,

        [Description("مجله")]
        [ResourceEnumField(FaName = "ایجاد مجله")]
        MagazinePost = 1202,

        [Description("مجله")]
        [ResourceEnumField(FaName = "ویرایش مجله")]
        MagazinePut = 1203,

        [Description("مجله")]
        [ResourceEnumField(FaName = "حذف مجله")]
        MagazineDelete = 1204,

        [Description("مجله")]
        [ResourceEnumField(FaName = "ویرایش محتوای مجله")]
        MagazineSavePages = 1205,
        
        [Description("مجله")] 
        [ResourceEnumField(FaName = "ذخیره پی دی اف مجله")] 
        MagazineSavePdf = 1206,
        
        [Description("مجله")]
        [ResourceEnumField(FaName = "حذف پی دی اف مجله ذخیره شده")] 
        MagazineDeleteSavedMagazine = 1207,
        
        [Description("مجله")] 
        [ResourceEnumField(FaName = "مشاهده لیست مجله های ذخیره شده")] 
        MagazineGetSavedMagazines = 1208,
        
        /// <summary>
        /// CustomizeMagazineTools (1209) is aliased later as
        /// SetPreviewMagazineAfterPdfUploadSetting.
        /// </summary>
        [Description("مجله")] 
        [ResourceEnumField(FaName = "شخصی سازی ابزارهای مجله")] 
        CustomizeMagazineTools = 1209, 

        #endregion

        #region TableTemplate

        /// <summary>
        /// Table template codes span 1301–1316 with 1303 unassigned, and they are declared out of
        /// numeric order. TableTemplateFilterBy is reused later as ViewTemplate.
        /// </summary>
        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "مشاهده لیست قالب های جداول")]
        [AdministrativePermission]
        TableTemplateFilterBy = 1301,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "ایجاد قالب جدول")]
        TableTemplatePost = 1302,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "ویرایش مشخصات قالب جدول")]
        TableTemplatePut = 1304,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "حذف قالب جدول")]
        TableTemplateDelete = 1305,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = " کپی قالب جدول")]
        TableTemplateCopy = 1307,

        /// <summary>
        /// TableTemplatePutPriority (1309) is aliased later as TemplateOrderEdit, and
        /// TableTemplatePreview (1306) below is aliased as PreviewTableTemplates.
        /// </summary>
        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "تغییر اولویت قالب جدول")]
        TableTemplatePutPriority = 1309,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "مشاهده پیش نمایش جدول")]
        TableTemplatePreview = 1306,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = " تهیه فایل پشتیبان از قالب های جدول")]
        TableTemplateExport = 1310,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = " بارگذاری فایل پشتیبان قالب های جدول")]
        TableTemplateImportFile = 1311,

        /// <summary>
        /// The TableStructure names share the table template Description and the 13xx band, so they
        /// appear in the same section as the template codes.
        /// </summary>
        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "ویرایش محتوای قالب جدول")]
        TableStructureSaveExcelData = 1308,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "مشاهده مقادیر سفارشی اطلاعات در گزارش ساز")]
        TableStructureGetCustomReportInfo = 1312,

        [Description("قالب جدول")]
        [ResourceEnumField(FaName = "ویرایش مقادیر سفارشی اطلاعات در گزارش ساز")]
        TableStructureSetCustomReportInfo = 1313, 

        /// <summary>
        /// CustomizeTableTemplateTools (1314) and TableTemplateSetPreviewOptions (1315) are reused
        /// later by SetPreviewTableTemplateAfterPdfUploadSetting and SetTemplatePreviewOptions
        /// respectively.
        /// </summary>
        [Description("قالب جدول")] 
        [ResourceEnumField(FaName = "شخصی سازی ابزارهای قالب جدول")] 
        CustomizeTableTemplateTools = 1314, 
    
        [Description("قالب جدول")] 
        [ResourceEnumField(FaName = "ویرایش تنظیمات پیش نمایش قالب جدول")] 
        TableTemplateSetPreviewOptions = 1315, 

        [Description("قالب جدول")] 
        [ResourceEnumField(FaName = "باز کردن قفل قالب جدول")]
        TableStructureAdminUnlock = 1316,

        #endregion

        #region Consolidation

        /// <summary>
        /// Consolidation codes are 1401, 1402 and 1404, with 1403 unassigned. ConsolidateFilterBy,
        /// ConsolidatePost and ConsolidateGetOwnerships are aliased later as
        /// ViewConsolidatedCompanyOption, SelectiveConsolidation and OwnershipModification.
        /// </summary>
        [Description("بخش شرکتهای مشمول تلفیق")]
        [ResourceEnumField(FaName = "مشاهده لیست شرکتهای مشمول تلفیق")]
        ConsolidateFilterBy = 1401,

        [Description("بخش شرکتهای مشمول تلفیق")]
        [ResourceEnumField(FaName = "مشمول تلفیق نمودن شرکت ها")]
        ConsolidatePost = 1402,

        [Description("بخش شرکتهای مشمول تلفیق")]
        [ResourceEnumField(FaName = "تعیین درصد مالکیت مستقیم")]
        ConsolidateGetOwnerships = 1404,

        #endregion

        #region ActionLog

        /// <summary>
        /// Action log codes fill 1501–1504, with OnlineUserFilterBy (1503) declared last.
        /// ActionLogDelete (1502) is reused later by the alias ShowUsageLogCapacity.
        /// </summary>
        [Description("فعالیت های کاربران")]
        [ResourceEnumField(FaName = "مشاهده فعالیت های کاربران")]
        [AdministrativePermission]
        ActionLogFilterBy = 1501,

        [Description("فعالیت های کاربران")]
        [ResourceEnumField(FaName = "حذف فعالیت های کاربران")]
        ActionLogDelete = 1502,

        [Description("فعالیت های کاربران")]
        [ResourceEnumField(FaName = "علامتگذاری فعالیت های کاربران")]
        ActionLogPutMark = 1504,

        [Description("فعالیت های کاربران")]
        [ResourceEnumField(FaName = "مشاهده کاربران فعال")]
        [AdministrativePermission]
        OnlineUserFilterBy = 1503,

        #endregion

        #region DynamicTables

        /// <summary>
        /// Data table codes fill 2001–2012 but are declared out of order, for example Put (2008)
        /// before Delete (2003). DynamicTableFilterBy (2001) is also the value of the later alias
        /// Consolidate.
        /// </summary>
        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "مشاهده لیست جدول های داده")]
        [AdministrativePermission]
        DynamicTableFilterBy = 2001,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "ایجاد جدول داده")]
        DynamicTablePost = 2002,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "ویرایش جدول داده")]
        DynamicTablePut = 2008,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "حذف جدول داده")]
        DynamicTableDelete = 2003,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "کپی جدول داده")]
        DynamicTableCopy = 2011,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "بایگانی جدول داده")]
        DynamicTableArchive = 2012,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "تغییر اولویت جدول داده")]
        DynamicTablePutPriority = 2004,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "مشاهده داده جدول ها")]
        DynamicTableDataFilterBy = 2005,

        [Description("جدول های داده")]
        [ResourceEnumField(FaName = "آپلود ساختار یااطلاعات جدول")]
        DynamicTableImportFile = 2006,

        [Description("جدول های داده")] 
        [ResourceEnumField(FaName = "دانلود اطلاعات جدول")] 
        DynamicTableGetExcel = 2007, 

        [Description("جدول های داده")] 
        [ResourceEnumField(FaName = "حذف داده جدول داده")] 
        DynamicTableRemoveData = 2009, 

        [Description("جدول های داده")] 
        [ResourceEnumField(FaName = "فعال/غیرفعال کردن دیتای جدول داده")] 
        DynamicTableDataPutStateType = 2010,
        
        #endregion

        #region DynamicDocument

        /// <summary>
        /// Calculation routine codes use 2020–2026 and 2032. ApplyCalculation (2032) is declared
        /// before RemoveCalculation (2026).
        /// </summary>
        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "مشاهده لیست روال های محاسبه")]
        [AdministrativePermission]
        DynamicDocumentFilterBy = 2020,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "ثبت روال محاسبه")]
        DynamicDocumentPost = 2021,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "ویرایش روال محاسبه")]
        DynamicDocumentPut = 2022,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "حذف روال محاسبه")]
        DynamicDocumentDelete = 2023,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "کپی روال محاسبه")]
        DynamicDocumentCopy = 2025,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "تغییر وضعیت روال محاسبه")]
        DynamicDocumentPutStateType = 2024,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "اجرای روال های محاسبه ")]
        DynamicDocumentApplyCalculation = 2032,

        [Description("روال های محاسبه")]
        [ResourceEnumField(FaName = "حذف اثر اجرای روال های محاسبه ")]
        DynamicDocumentRemoveCalculation = 2026,

        #endregion

        #region DataReceivingConnections

        /// <summary>
        /// Every data-receiving connection code carries AdministrativePermission. They come in
        /// List/Manage pairs at 2100/2101, 2105/2106 and 2109/2110. Each list code has two later
        /// aliases and each manage code has one, for example BalanceSheetView and ViewConnections
        /// for 2100.
        /// </summary>
        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده و اجرای ارتباط های فایل تراز")]
        BalanceSheetConnectionList = 2100,

        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مدیریت ارتباط فایل تراز")]
        BalanceSheetConnectionManage = 2101,

        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده و اجرای ارتباط های جدولهای داینامیک")]
        DynamicTableConnectionList = 2105,

        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مدیریت ارتباط جدول داینامیک")]
        DynamicTableConnectionManage = 2106,

        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مشاهده و اجرای ارتباط های کاربرگ")]
        BalanceReportConnectionList = 2109,

        [Description("ارتباطات دریافت داده")]
        [AdministrativePermission]
        [ResourceEnumField(FaName = "مدیریت ارتباط کاربرگ")]
        BalanceReportConnectionManage = 2110,

        #endregion

        #region DominoExternalAccess

        /// <summary>
        /// External access codes fill 2200–2205 and have no later aliases.
        /// </summary>
        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api دریافت اطلاعات دوره مالی ")]
        DominoEndpointGetPeriodDetails = 2200,

        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api دریافت شمای جدول داینامیک ")]
        DominoEndpointGetTableScheme = 2201,

        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api ارسال دیتا برای ثبت در جدول داینامیک ")]
        DominoEndpointReceiveData = 2202,

        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api دریافت اطلاعات ارتباطات  از نوع ماژول ")]
        DominoEndpointGetConnectionDetails = 2203,

        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api دریافت پیش نمایش قالب جدول ")]
        DominoEndpointGetTableTemplate = 2204,

        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = " دسترسی به Api اجرای ماژول آپدیت فایل تراز ")]
        DominoEndpointUpdateBalanceSheets = 2205,

        #endregion

        #region CompanyInformation

        /// <summary>
        /// Company information codes fill 2300–2310. CompanyInfoFilterBy is the only one of them
        /// marked with AdministrativePermission.
        /// </summary>
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده فرم ها")]
        [AdministrativePermission]
        CompanyInfoFilterBy = 2300,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ثبت فرم ")]
        CompanyInfoPost = 2301,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ویرایش فرم ")]
        CompanyInfoPut = 2302,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "حذف فرم")]
        CompanyInfoDelete = 2303,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مقداردهی فرم ")]
        CompanyInfoPutValue = 2304,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده اطلاعات شرکتها")]
        CompanyInfoDataFilterBy = 2305,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "دریافت خروجی اکسل اطلاعات شرکتها")]
        CompanyInfoGetExcel = 2306,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مقداردهی فرم")]
        CompanyInfoDataPost = 2307,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ویرایش مقادیر فرم")]
        CompanyInfoDataPut = 2308,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "حذف مقادیر فرم")]
        CompanyInfoDataDelete = 2309,

        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "بایگانی فرم ")]
        CompanyInfoArchive = 2310,

        #endregion

        #region SystemManagement

        /// <summary>
        /// PutSystemSettings (2400) is the target of two later aliases, GetClientGlobalIP and
        /// RootAdmin. A value stored as 2400 satisfies a check written with any of the three names.
        /// </summary>
        [Description("مدیریت سامانه")]
        [ResourceEnumField(FaName = "تنظیمات سامانه")]
        [AdministrativePermission]
        PutSystemSettings = 2400,
        #endregion
        /// <summary>
        /// From here on, a name assigned from another member is an alias that compiles to that
        /// member's int. Attributes belong to the declaring field, so an alias has no Description
        /// or ResourceEnumField of its own. ToString on a shared value may return any of its names.
        /// Two aliases of one value cannot both be case labels in a single switch.
        /// </summary>
        Access_View = AccessFilterBy,
        AddNode = NodePost,
        AdjustmentOptions = AdjustmentDocumentFilterBy,
        AnnexManagement = BalanceReportConnectionManage,
        AnnexView = BalanceReportConnectionList,
        ArchivePeriod = PeriodArchive,
        BalanceSheetManagement = BalanceSheetConnectionManage,
        BalanceSheetView = BalanceSheetConnectionList,
        /// <summary>
        /// BankDetailView is not an alias: it has its own value and attributes. Each literal value
        /// in this block is 2400 plus the member's one-based position in this alphabetical list.
        /// For example, BankDetailView is ninth and gets 2409, and ThirdPartyDetail is fifty-eighth
        /// and gets 2458.
        /// </summary>
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده جزئیات بانک")]
        BankDetailView = 2409,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ایجاد اطلاعات پایه")]
        BaseCreate = 2410,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده اطلاعات پایه")]
        BaseView = 2411,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده محصولات جانبی")]
        ByProductView = 2412,
        ChangeStructure = NodePut,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "مشاهده چک ها")]
        ChequeView = 2414,
        CompanyModify = CompanyPut,
        CompanyView = CompanyFilterBy,
        /// <summary>
        /// CompanyViewChart (2417) carries the groups Description, unlike the neighbouring literal
        /// codes, which use the company information Description.
        /// </summary>
        [Description("گروه ها")]
        [ResourceEnumField(FaName = "مشاهده نمودار شرکت ها")]
        CompanyViewChart = 2417,
        /// <summary>
        /// Consolidate equals DynamicTableFilterBy, so its value is 2001, not one of the 14xx
        /// consolidation codes. Any holder of 2001 matches a check written as Consolidate.
        /// </summary>
        Consolidate = DynamicTableFilterBy,
        ConsolidatedPeriod = PeriodPutSubmit,
        /// <summary>
        /// CopyPeriod, CreateRootPeriod and CreateSubPeriod all evaluate to 302. They are
        /// indistinguishable at run time, and only one of them can label a case in a given switch.
        /// </summary>
        CopyPeriod = PeriodPost,
        CreateRootPeriod = PeriodPost,
        CreateSubPeriod = PeriodPost,
        DeletePeriod = PeriodDelete,
        DynamicTableManagement = DynamicTableConnectionManage,
        DynamicTableView = DynamicTableConnectionList,
        EditDataTable = BalanceSheetFilterBy,
        EditNode = NodePut,
        /// <summary>
        /// EquityModify (2428) follows the same position rule: it is the twenty-eighth name in this
        /// list.
        /// </summary>
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ویرایش حقوق مالکانه")]
        EquityModify = 2428,
        /// <summary>
        /// Financial_Statement_View_FinDates, PreviewMagazine and
        /// Reporting_ViewCompaniesFinancialReports all resolve to 1201.
        /// </summary>
        Financial_Statement_View_FinDates = MagazineFilterBy,
        /// <summary>
        /// GetClientGlobalIP and RootAdmin both resolve to 2400, the system settings code.
        /// </summary>
        GetClientGlobalIP = PutSystemSettings,
        GetMappingData = BalanceSheetMapping,
        GetTreeMappingData = TreeMapping,
        GetTrees = TreeFilterBy,
        GroupPeriod = PeriodPutSubmit,
        HierarchyMapping = TreePutTreeSetting,
        /// <summary>
        /// InsertOrderDetailsByProject has the company information Description but the value 2436.
        /// It lies outside that feature's 2300–2310 band, because the literals in this block follow
        /// list position.
        /// </summary>
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ثبت جزئیات سفارش بر اساس پروژه")]
        InsertOrderDetailsByProject = 2436,
        OperatingPeriod = PeriodPutSubmit,
        OwnershipModification = ConsolidateGetOwnerships,
        PeriodClosingMode = PeriodPutClosed,
        PeriodEdit = PeriodPut,
        PreviewMagazine = MagazineFilterBy,
        PreviewTableTemplates = TableTemplatePreview,
        /// <summary>
        /// PriceCreate (2443), ProjectCreate (2444) and SalePrice (2447) are literal codes, not
        /// aliases. New literal codes must avoid 2400–2458 values already taken in this block.
        /// </summary>
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ایجاد قیمت")]
        PriceCreate = 2443,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "ایجاد پروژه")]
        ProjectCreate = 2444,
        Reporting_ViewCompaniesFinancialReports = MagazineFilterBy,
        RootAdmin = PutSystemSettings,
        [Description("اطلاعات شرکتها")]
        [ResourceEnumField(FaName = "قیمت فروش")]
        SalePrice = 2447,
        SelectiveConsolidation = ConsolidatePost,
        /// <summary>
        /// SetCompanyPriod, ViewPeriodHistory and ViewPeriodSummary all equal PeriodFilterBy, 301.
        /// </summary>
        SetCompanyPriod = PeriodFilterBy,
        /// <summary>
        /// SetComparatives and UpdatePeriodDangerZone both resolve to 310, PeriodPutComparatives.
        /// </summary>
        SetComparatives = PeriodPutComparatives,
        SetPreviewMagazineAfterPdfUploadSetting = CustomizeMagazineTools,
        SetPreviewTableTemplateAfterPdfUploadSetting = CustomizeTableTemplateTools,
        SetTemplatePreviewOptions = TableTemplateSetPreviewOptions,
        SetValue = TreeImportFile,
        ShowAdjustmentInfoOfCurrentPeriod = AdjustmentDocumentItemFilterBy,
        ShowUsageLogCapacity = ActionLogDelete,
        TemplateOrderEdit = TableTemplatePutPriority,
        /// <summary>
        /// ThirdPartyDetail has the external access Description, yet its value 2458 comes from its
        /// list position, not from the 2200–2205 external access band.
        /// </summary>
        [Description("دسترسی خارجی")]
        [ResourceEnumField(FaName = "جزئیات اشخاص ثالث")]
        ThirdPartyDetail = 2458,
        UpdatePeriodDangerZone = PeriodPutComparatives,
        UpdatePeriodSetting = PeriodPut,
        User_ChangeProfile = UserPut,
        User_UpdateAccess = UserPostAccess,
        ViewApiConnection = DynamicTableConnectionList,
        ViewBalanceSheetOption = BalanceSheetFilterBy,
        /// <summary>
        /// ViewChartOption, ViewConsolidationTrees, ViewMappings and ViewTreeToolBox, together with
        /// GetTrees above, all equal 501. TreeFilterBy therefore has five alias names.
        /// </summary>
        ViewChartOption = TreeFilterBy,
        ViewCompanies = CompanyFilterBy,
        ViewConnections = BalanceSheetConnectionList,
        ViewConsolidatedCompanyOption = ConsolidateFilterBy,
        ViewConsolidationTrees = TreeFilterBy,
        ViewLocalConnection = BalanceReportConnectionList,
        ViewMappings = TreeFilterBy,
        ViewPeriodHistory = PeriodFilterBy,
        ViewPeriodSummary = PeriodFilterBy,
        ViewTemplate = TableTemplateFilterBy,
        ViewTreeToolBox = TreeFilterBy,
        ViewUsers = UserFilterBy,
        /// <summary>
        /// Worksheet_View equals 902 and is the last member, written without a trailing comma. A
        /// member added after it needs a comma placed here first.
        /// </summary>
        Worksheet_View = BalanceReportFilterBy
    }
}

/*
 * Lists the items a period is made of as string constants, each equal to its own field name and
 * tagged with a Persian title through DescriptionAttribute. GetDescription and GetName both go
 * through Find, which scans this class by reflection on every call, so adding a constant with the
 * attribute is enough for it to be found. An unknown code, or a known one without the attribute,
 * falls back to the code itself.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Domino.CommonResource.Constants
{
    // The items of a period (what a period holds, what can be copied or cleared); each code carries its Persian title
    public static class PeriodSummaryFields
    {
        /// <summary>
        /// GetDescription returns this attribute's text for the code "Period"; a constant without
        /// the attribute would yield its code instead.
        /// </summary>
        [Description("دوره مالی")]
        public const string Period = "Period";
        [Description("دوره های مالی وابسته")]
        public const string AffiliatedPeriods = "AffiliatedPeriods";
        [Description("دوره های مالی تلفیق شده")]
        public const string ConsolidatedPeriods = "ConsolidatedPeriods";
        [Description("اسناد تعدیل")]
        public const string Adjustment = "Adjustment";
        [Description("اسناد تعدیل جریان وجوه نقد")]
        public const string CashFlowAdjustment = "CashFlowAdjustment";
        [Description("دسته های اسناد تعدیل")]
        public const string AdjustingCategories = "AdjustingCategories";
        [Description("فایل های تراز")]
        public const string BalanceSheet = "BalanceSheet";
        [Description("نگاشت")]
        public const string Mapping = "Mapping";
        [Description("نتیجه نگاشت")]
        public const string MappingResult = "MappingResult";
        [Description("نگاشت کدهای تراز")]
        public const string MappingTemplate = "MappingTemplate";
        [Description("نگاشت گره ها")]
        public const string NodeMappings = "NodeMappings";
        [Description("توسعه گره ها")]
        public const string NodeExpansions = "NodeExpansions";
        [Description("درختواره های اختصاصی")]
        public const string PrivateTrees = "PrivateTrees";
        [Description("مقادیر دستی گره ها")]
        public const string ManualTreeNodeValues = "ManualTreeNodeValues";
        [Description("مقادیر گره های درختواره متنی")]
        public const string TextualTreeNodeValues = "TextualTreeNodeValues";
        [Description("روال های محاسباتی")]
        public const string DynamicDocuments = "DynamicDocuments";
        [Description("داده های جداول")]
        public const string DynamicTableData = "DynamicTableData";
        [Description("ساختار جداول")]
        public const string DynamicTableScheme = "DynamicTableScheme";
        [Description("مجله ها")]
        public const string Magazine = "Magazine";
        [Description("قالب های جدول")]
        public const string TableTemplate = "TableTemplate";
        [Description("محتوای قالب های جدول")]
        public const string TableTemplateContent = "TableTemplateContent";
        [Description("دوره های مقایسه ای دوره ها")]
        public const string ComprativeForPeriods = "ComprativeForPeriods";
        /// <summary>
        /// Codes are compared with ordinal string equality, so callers must pass exactly this
        /// spelling and case.
        /// </summary>
        [Description("دوره های مقایسه ای مجله ها")]
        public const string ComprativeForMagazines = "ComprativeForMagazines";

        // Persian title of an item, by its code
        public static string GetDescription(string code) =>
            Find(code)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? code;

        // name of an item, by its code
        public static string GetName(string code) => Find(code)?.Name ?? code;

        /// <summary>
        /// Matches on the constant's value, not its name, and IsLiteral keeps out static readonly
        /// fields; since every value here equals its field name, GetName returns the input
        /// unchanged for a known code as well. The cast assumes each literal is a string, so a
        /// non-string const added here would throw, and a null code matches nothing and comes back
        /// as null.
        /// </summary>
        private static FieldInfo Find(string code) =>
            typeof(PeriodSummaryFields).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && (string)f.GetRawConstantValue() == code);
    }
}

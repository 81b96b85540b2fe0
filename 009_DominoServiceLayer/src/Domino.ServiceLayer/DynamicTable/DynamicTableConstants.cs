using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    // ثابت های جدول های پویا و اسناد محاسباتی (عملگرهای مانگو، کلیدهای پیام خطا، اجزای فرمول ستون ها)

    #region Mongo operators

    /// <summary>
    /// مراحل و عملگرهای pipeline مانگو
    /// </summary>
    public static class AggregateOperators
    {
        public const string Match = "$match";
        public const string Group = "$group";
        public const string Project = "$project";
        public const string Sort = "$sort";
        public const string Sum = "$sum";
        public const string First = "$first";
        public const string Last = "$last";
        public const string Year = "$year";
    }

    /// <summary>
    /// عملگرهای پرس و جوی مانگو
    /// </summary>
    public static class MongoQueryManagement
    {
        public const string Match = "$match";
        public const string Ne = "$ne";
        public const string Sum = "$sum";
        public const string Max = "$max";
        public const string Min = "$min";
        public const string Avg = "$avg";
        public const string Concat = "$concat";
        public const string Multiply = "$multiply";
    }

    /// <summary>
    /// عملگرهای گروه بندی مانگو
    /// </summary>
    public static class AggregationGroupOperations
    {
        public const string Sum = "sum";
    }

    /// <summary>
    /// نام عملگرهای یک ورودی مانگو (با GetDynamicPropertyValue پیشوند $ می گیرند)
    /// </summary>
    public static class AggregationSingleCalculations
    {
        public const string Push = "push";
        public const string Limit = "limit";
        public const string Skip = "skip";
    }

    /// <summary>
    /// نام عملگرهای چند ورودی مانگو (پیشوند $ در محل استفاده)
    /// </summary>
    public static class AggregationMultipleCalculations
    {
        public const string Sum = "sum";
        public const string Divide = "divide";
    }

    /// <summary>
    /// نام عملگرهای مقدار فیلد مانگو (با GetDynamicPropertyValue پیشوند $ می گیرند)
    /// </summary>
    public static class OperatorMongodb
    {
        // [$field, 0]: مقدار فیلد و در نبود آن صفر
        public const string GetFieldValue = "ifNull";
        // [expression, 0, -1]: کل متن
        public const string SubString = "substr";
    }

    /// <summary>
    /// عملگر پرچم های سطر (سطر موقت: پرچم ندارد)
    /// </summary>
    public static class BasicFields
    {
        public const string IsDeletedFlag = "$exists";
    }

    /// <summary>
    /// عنوان های عملگرها، گروه بندی و شرط های مانگو
    /// </summary>
    public static class KeConstants
    {
        public const string DollarSign = "$";
        // مسیر فیلد ستون در عبارت مانگو: {0} = ترتیب ستون
        public const string NumericFormat = "${0}";

        public static class CommonTitles
        {
            public const string InputFlag = "$exists";
        }

        public static class OperatorTitles
        {
            public const string And = "$and";
            public const string Eq = "$eq";
            public const string Match = "$match";
            public const string Aggregation = "$group";
        }

        public static class GroupingTitles
        {
            public const string Id = "_id";
            public const string Sum = "$sum";
            public const string Avg = "$avg";
            // تعداد سطرهای هر گروه (وزن میانگین گروه ها)
            public const string Count = "count";
        }
    }

    #endregion

    #region Formula of computational fields

    /// <summary>
    /// دسته فرمول در شرط ها و فرمول ها ([دسته]{...})؛ فرمول گره های درخت حساب ها دسته 2 است
    /// </summary>
    internal enum FormulaCategories
    {
        Account = 2
    }

    /// <summary>
    /// جدول فرمول در [دسته]{...}: جدول مبدا یا درخت حساب های شرکت
    /// </summary>
    internal enum TableType
    {
        Source = 1,
        Company = FormulaCategories.Account
    }

    public static class CalculationParenthesisOpertors
    {
        public const char OpenParenthesis = '(';
        public const char CloseParenthesis = ')';
    }

    public static class CalculationBasicOpertors
    {
        public const char Plus = '+';
        public const char Minus = '-';
        public const char Multiply = '*';
        public const char Divide = '/';
    }

    public static class CalculationPunctuationOpertors
    {
        public const char Bropen = '[';
        public const char Brclose = ']';
    }

    /// <summary>
    /// نام فیلد ستون در سطرهای جدول: {0} = ترتیب ستون
    /// </summary>
    public static class FormatConstants
    {
        public const string FieldId = "{0}";
    }

    /// <summary>
    /// نام عنصر مقدار ستون در خروجی گروه بندی محاسبات و در سطر تجمیع
    /// </summary>
    public static class DynamicPrefixTitles
    {
        public static string GetNumericFixPrefix(int fieldOrder)
        {
            return $"first{fieldOrder}";
        }

        public static string GetNumericFixAggregationPrefix(int fieldOrder)
        {
            return fieldOrder.ToString();
        }
    }

    /// <summary>
    /// نام ویژگی های سند پویا در گروه بندی فهرست اسناد
    /// </summary>
    public static class DynamicDocumentProperties
    {
        public const string DynamicDocumentType = nameof(Domino.ViewModels.DynamicDocumentViewModel.DynamicDocumentType);
        public const string FolderId = nameof(Domino.ViewModels.DynamicDocumentViewModel.FolderId);
    }

    /// <summary>
    /// ترتیب ستون های سیستمی پرچم موقت (جدول برنامه و جدول گزارش)
    /// </summary>
    public static class DynamicTablesSystemFieldOrder
    {
        public const string ProcessTemp = "11";
        public const string ReportTemp = "1";
    }

    /// <summary>
    /// نام ویژگی های جدول در گروه بندی فهرست جدول ها (با حروف کوچک)
    /// </summary>
    public static class TableSort
    {
        public static readonly string FolderId = nameof(Domino.ViewModels.TableViewModel.FolderId).ToLower();
    }

    /// <summary>
    /// مسیر و نام فایل های خروجی جدول ها
    /// </summary>
    public static class TableConfigData
    {
        public const string TableSchemaPath = "~/App_Data/TableSchemas/";
        // الگوی جست و جوی فایل های پیشین جدول: {0} = نام جدول
        public const string Title = "{0}*.xlsx";
        // فیلد ستون در projection: {0} = ترتیب ستون
        public const string DataItem = "{0}";
    }

    public static class FileFolder
    {
        public const string FilesFolder = "~/App_Data/Files/";
    }

    #endregion

    #region Error message keys and texts

    /// <summary>
    /// کلیدهای مقادیر پیام های خطا (KeyValues)
    /// </summary>
    public static class KeyValuesConstants
    {
        public const string QueryPart = "QueryPart";
        public const string Field = "Field";
        public const string Format = "Format";
        public const string SheetType = "SheetType";
    }

    public static class MessageParams
    {
        public const string FieldName = "FieldName";
        public const string RecordTitle = "RecordTitle";
    }

    public static class KeysTitle
    {
        public const string DocumentTitle = "DocumentTitle";
        public const string PeriodTitle = "PeriodTitle";
    }

    /// <summary>
    /// بخش های شرط و قالب تاریخ (قالب تاریخ شمسی با j آغاز می شود؛ حروف قالب در بررسی مقدار به رقم تبدیل می شوند)
    /// </summary>
    public static class QueryPart
    {
        public const string SourceTable = "جدول مبدا";
        public const string CalculationTable = "جدول محاسبات";
        public const string DestinationTable = "جدول مقصد";
        public const string SeperatorComma = "، ";
        public const string PersainDateTimeSign = "j";
        public const string PersainDate = "d";
        public const string PersainYear = "y";
        public const string PersainMonth = "M";
        public const string GregorianDate = @"\d";
    }

    /// <summary>
    /// متن های مقادیر پیام های خطا
    /// </summary>
    public static class Errors
    {
        // {0} = شماره ردیف کد حساب مقصد
        public const string CheckRecodeNumber = "ردیف {0}";
    }

    public static class CommonMessages
    {
        public const string DataNotFound = "داده ای برای ثبت ارسال نشده است";
        public const string UndefinedScheme = "جدول تعریف نشده است";
    }

    #endregion
}

namespace Domino.CommonResource.Constants
{
    public static class DynamicTitles
    {
        public static string DocumentId
            = "Transaction.DocumentId".ToLower();
        
        public static string RowId
            = "DyanmicRowId".ToLower();
        
        public static string StateType
            = "DynamicState".ToLower();
        
        //DocumentCode
        public static  string DocumentCode
            = "Transaction.DocumentCode".ToLower();

        public static string UpdatedFields
            = "UpdatedFields".ToLower();
        public const string SourceCondition = "جدول مبدا";

        public const string ExpenseCondition = "مراکز هزینه";

        public const string CalculationCondition = "جدول محاسبات";
        public const string DestinationCondition = "جدول مقصد";

        public const string DocumentCodeTitle = "استفاده شده در سند";
        public static string Temp
            = "DynamicTemp".ToLower();

        public const int PossibleDynamicIndexCount = 14;

    }
}

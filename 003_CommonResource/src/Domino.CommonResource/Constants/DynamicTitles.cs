namespace Domino.CommonResource.Constants
{
    /// <summary>
    /// Field names and query pieces for the dynamic tables stored in MongoDB. The static string
    /// members are lowercased once, when the type is first used. The const members are copied into
    /// each calling assembly at compile time, so a changed const reaches only callers that are
    /// rebuilt.
    /// </summary>
    public static class DynamicTitles
    {
        /// <summary>
        /// Holds "transaction.documentid". In a MongoDB filter the dot selects the documentid field
        /// inside the transaction subdocument, so the stored names must be lowercase as well.
        /// </summary>
        public static string DocumentId
            = "Transaction.DocumentId".ToLower();
        
        // a row's id is the id MongoDB gives the row document (_id): no writer of rows sets a field of another name
        public static string RowId
            = "_id";
        
        /// <summary>
        /// Holds "dynamicstate".
        /// </summary>
        public static string StateType
            = "DynamicState".ToLower();
        
        //DocumentCode
        public static  string DocumentCode
            = "Transaction.DocumentCode".ToLower();

        /// <summary>
        /// Holds "updatedfields".
        /// </summary>
        public static string UpdatedFields
            = "UpdatedFields".ToLower();
        /// <summary>
        /// The four condition titles below are Persian text, not field names, and are not
        /// lowercased.
        /// </summary>
        public const string SourceCondition = "جدول مبدا";

        public const string ExpenseCondition = "مراکز هزینه";

        public const string CalculationCondition = "جدول محاسبات";
        public const string DestinationCondition = "جدول مقصد";

        /// <summary>
        /// Also Persian text rather than a field name.
        /// </summary>
        public const string DocumentCodeTitle = "استفاده شده در سند";
        /// <summary>
        /// Holds "dynamictemp".
        /// </summary>
        public static string Temp
            = "DynamicTemp".ToLower();

        /// <summary>
        /// A const, so this count is fixed into callers at build time.
        /// </summary>
        public const int PossibleDynamicIndexCount = 14;

        // names of the MongoDB aggregation stages and fields the dynamic table queries use
        public const string Id = "_id";
        /// <summary>
        /// Same value as Id, so either spelling refers to the row's _id.
        /// </summary>
        public const string ID = "_id";
        public const string Match = "$match";
        public const string Group = "$group";
        public const string Project = "$project";
        /// <summary>
        /// The $count stage replaces the documents with a single document that holds their number.
        /// </summary>
        public const string Count = "$count";
        /// <summary>
        /// Data and Code have no $ prefix, so they name fields rather than refer to field values.
        /// </summary>
        public const string Data = "data";
        public const string Code = "code";
        /// <summary>
        /// Left as written, unlike the lowercased titles around it, so it stays "PeriodId".
        /// </summary>
        public static string PeriodId = "PeriodId";
        /// <summary>
        /// Holds "checkkeyindicator", and the one below holds "checkkeylastlevel".
        /// </summary>
        public static string CheckKeyIndicator
            = "CheckKeyIndicator".ToLower();
        public static string CheckKeyLastLevel
            = "CheckKeyLastLevel".ToLower();

        // a field of a row is stored under its order: {0} = order of the field
        public const string ColumnIndex = "{0}";
        // the row itself in a $group stage ("$" + Document + ".{order}" = "$$ROOT.{order}")
        public const string Document = "$ROOT";
        /// <summary>
        /// ValueChar and FirstNeeded are bare format slots: string.Format(ValueChar, 3) gives "3".
        /// </summary>
        public const string ValueChar = "{0}";
        /// <summary>
        /// The literal has no $ prefix in C#, so the "$" is plain text. string.Format(Single, 3)
        /// gives "$3", a MongoDB reference to the value of field 3.
        /// </summary>
        public const string Single = "${0}";
        /// <summary>
        /// string.Format(Firsts, 3) gives "$_id.3", the value of part 3 of the $group key.
        /// </summary>
        public const string Firsts = "$_id.{0}";
        public const string FirstNeeded = "{0}";
        /// <summary>
        /// string.Format(FirstNeededIndex, 3) gives "first3".
        /// </summary>
        public const string FirstNeededIndex = "first{0}";
        // the field of the accounting code in a row of an expense table
        public const string ExpenseCenterAccountingCodeColumnIndex = "2";

        // keys of ErrorMessage.KeyValues
        public const string FieldOrders = "FieldOrders";
        public const string RowOrder = "RowOrder";

    }
}

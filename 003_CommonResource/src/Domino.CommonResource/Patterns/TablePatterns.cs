namespace Domino.CommonResource.Patterns
{
    /// <summary>
    /// Building blocks of the table patterns: table and column names, table functions and the report's node constants.
    /// </summary>
    public static class TablePatterns
    {
        public const string TableName = @"table";
        public const string TableColumnName = @"[A-Za-z_][A-Za-z0-9_]*";
        public const string IsTableColumn = @"^" + TableColumnName + @"\[[^\[\]]+\]$";
        public const string AcceptableColumnName = @"^[A-Za-z\u0600-\u06FF_][A-Za-z0-9\u0600-\u06FF_ ]*$";
        public const string AcceptableColumnTypes = @"^(T|C|D|V|N|L|E)$";
        // An operand of a node formula ([node:101]+[node:102]) once FormulaValidator has removed its brackets and symbols.
        public const string Variable = @"\d+";
        // ...or of a document's formula, whose table columns are read as [3] (FormulaExtractor)
        public const string TableColumnFunctionName = @"(node:)?";
        public const string GeneralTableColumnFunctionName = @"node:";
        public const string ExactCompareFunctionName = @"(Exact)";
        public const string VariantCompareFunctionName = @"(Variant)";
        public const string ConstantNameBeginning = @"\[node:";
        public const string IterableTableName = @"table";
        // a node phrase of a cell ([node:'code'], TreeNodePhraseComplexPattern): the node cell (IsTreeNode, CellInfoType.NodeInCell)
        public const string IterableTableColumnNameBeginning = @"\[node:";
    }

    public static class ListEnumrablePatterns
    {
        public const string Enumerations = @"(\([^\(\)]+\))?";
    }

    public static class ReportingPatterns
    {
        public const string ConstantPattern = @"^=";
    }

    public static class TokenizationPatterns
    {
        public const string TotalWrapperSymbol = @"(\$)";
    }
}

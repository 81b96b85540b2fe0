/*
 * Holds the regex strings a report generator uses to recognize sum formulas, table-column and
 * tree-node references, cell addresses, information and comparative-period constants, and the sum,
 * AVG, max and min functions. Pieces come from TablePatterns, ReportingPatterns and
 * DynamicTablesPatterns, and most function patterns share the private name group.
 */
namespace Domino.CommonResource.Patterns
{
    public static class ReportGeneratorPatterns
    {
        /// <summary>
        /// (?i) makes the rest case-insensitive, so "=SUM(A:1:5)" matches; the older form uses
        /// commas, as in "=sum(A,1,5)".
        /// </summary>
        public const string CustomSumFunctionPattern = @"^=(?i)sum\({1}[a-zA-Z]+:[\d]+:[\d]+\)$";
        public const string OldCustomSumFunctionPattern = @"^=(?i)sum\({1}[a-zA-Z]+,[\d]+,[\d]+\)$";

        private static string _basicReportFunctionName = @"((sum)|(AVG)|(max)|(min))";

        #region TableColumnNode

        #region Constants

        /// <summary>
        /// An underscore and one letter from each of four sets, e.g. "_STYY" or "_ENDP".
        /// </summary>
        public static string InformationConstants = @"(_(S|E)(T|N|D)(Y|M|D)(Y|P))";

        public static string ComparativePeriodNameConstants = @"((comparativePeriodName)|(comparativePeriodDisplayName))";
        public static string ComparativePeriodDateConstants = "comparativePeriod" + DynamicTablesPatterns.AcceptableDateFormat;

        public static string ComparativePeriodYearConstants = "comparativeYear";
        public static string ComparativePeriodConstants =
            @"(_" + ComparativePeriodNameConstants + "|" + ComparativePeriodDateConstants + "|" +
            ComparativePeriodYearConstants + @")";

        #endregion

        /// <summary>
        /// A table or column name, then brackets holding text, an optional "@" with digits, a
        /// required "&gt;%" and more text with an optional "%&gt;", e.g. "[x@2&gt;%y%&gt;]" after
        /// the name.
        /// </summary>
        public static string TableColumnPattern = @"(" + TablePatterns.TableName + @"|" +
                                                  TablePatterns.TableColumnName +
                                                  @")\[[^@\[\]>\%]+(@(\d+))?(>\%){1}[^@\[\]>\%]+(\%>)?\]";

        public static string TreeNodePattern = @"" + TablePatterns.ConstantNameBeginning + "[^@\\s<]+?\\]";

        public static string TreeNodeNamePattern = TablePatterns.ConstantNameBeginning+ "(?!((comparativePeriodName)|(comparativePeriodDisplayName)|(comparativePeriod)|(comparativeYear)))[^@\\s<]+";

        public static string CellAddressPattern = @"\d+";

        #region NodePhrase

        public static string TreeNodePhraseComplexPattern = @"(" + TablePatterns.IterableTableColumnNameBeginning +
                                                            @"[^@\[\]<]+)|(" + TablePatterns.IterableTableName +
                                                            @"<" + CellAddressPattern + @"?,?" + CellAddressPattern +
                                                            ">)";

        /// <summary>
        /// The lookaheads after the cell address reject a following "comparative", "_C" or "_S", so
        /// this alternative does not take a constant attached to the address as a simple node.
        /// </summary>
        public static string TreeNodePhraseSimplePattern = @"[^<]+|" + TablePatterns.IterableTableName + @"<" +
                                                           CellAddressPattern + @">((?!(comparative|_C|_S))(?!(comparative|_C|_S)-)(?!(comparative|_C|_S)_))";

        public static string TreeNodePhraseBasicPattern = @"[^<]+";

        #endregion

        #endregion

        #region Fragment

        public static string LinkedPattern = @"linked";

        public static string ConsolidatedPattern = @"Convert";

        public static string ConstantPattern = @"" + ReportingPatterns.ConstantPattern +
                                               @"(" + InformationConstants + "|" + ComparativePeriodConstants + @")";

        #endregion

        #region FunctionName

        /// <summary>
        /// The lazy group must reach a ')' at the very end, so in "sum(a)+max(b)" it captures
        /// "a)+max(b".
        /// </summary>
        public static string FunctionPattern = @"" + _basicReportFunctionName + @"\(" + @"(.*?)\)$";

        public static readonly string ColumnFunctionsPattern = @"" + _basicReportFunctionName + "\\([a-zA-Z]" + @"+?\)";

        public static readonly string TotalSumFunctionPattern = @"" + "^" + "=sum" + @"\(.*?\)$";
        public static readonly string GroupSumFunctionPattern = @"" + "^" + "=G" + _basicReportFunctionName + @"\(.*?\)$";

        public static readonly string MiddleFormulaPattern = @"" + _basicReportFunctionName + @"\((.*?)\)";

        /// <summary>
        /// Two functions, each preceded by =, &lt;= or &gt;=, e.g. "=sum(a)&lt;=max(b)".
        /// </summary>
        public static readonly string FormulaPattern = @"^(=|<=|>=)" + MiddleFormulaPattern + @"(=|<=|>=)" + MiddleFormulaPattern + @"$";
        public static readonly string MiddleColumnFunctionPattern = @"" + _basicReportFunctionName + @"\((.*?)\)";
        public static readonly string MiddleFunctionPattern = @"" + _basicReportFunctionName + @"\((.*?)\)";
        #endregion
    }
}

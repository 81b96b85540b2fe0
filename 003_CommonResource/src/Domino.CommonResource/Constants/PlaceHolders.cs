/*
 * Template placeholder pairs: each token is its key wrapped as "${" + key + "}", so Row is
 * "${row}" and RowKey is "row". Keys are all lowercase, and every token starts with "${" and ends
 * with "}", so no token occurs inside another.
 */
using System.Web;

namespace Domino.CommonResource.Constants
{
    public static class PlaceHolders
    {
        /// <summary>
        /// Each token is a separate literal rather than built from its key, so renaming a key such
        /// as RowKey needs the same edit in Row or the two stop matching.
        /// </summary>
        public const string Row = "${row}";
        public const string RowKey = "row";
        public const string Col = "${col}";
        public const string ColKey = "col";
        public const string CellAddress = "${celladdress}";
        public const string CellAddressKey = "celladdress";
        public const string Difference = "${difference}";
        public const string DifferenceKey = "difference";
        public const string AdjustmentName = "${adjustmentname}";
        public const string AdjustmentNameKey = "adjustmentname";
        public const string SheetData = "${sheetdata}";
        public const string SheetDataKey = "sheetdata";
        public const string Date = "${date}";
        public const string DateKey = "date";
        public const string Name = "${name}";
        public const string NameKey = "name";
        public const string Item = "${item}";
        public const string ItemKey = "item";
        public const string Set = "${set}";
        public const string SetKey = "set";
        public const string Count = "${count}";
        public const string CountKey = "count";
        public const string Format = "${format}";
        public const string FormatKey = "format";
        public const string FormulaType = "${formulatype}";
        public const string FormulaTypeKey = "formulatype";
        public const string LoopMaker = "${loopmaker}";
        public const string LoopMakerKey = "loopmaker";
        public const string Period = "${period}";
        public const string PeriodKey = "period";
        public const string Company = "${company}";
        public const string CompanyKey = "company";
    }
}

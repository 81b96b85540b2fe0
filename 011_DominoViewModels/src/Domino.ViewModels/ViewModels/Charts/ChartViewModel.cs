/*
 * Chart definition as a view model, with the same members as the compact Chart class. It adds
 * computed EPPlus values for export to Excel. Each computed property is worked out again on every
 * read and left out of JSON. The three row and axis getters parse DataSource independently, and
 * each needs it in the form "A1:C10", with or without square brackets. A value with no colon, or
 * with no row digits after the column letters, makes int.Parse or the array index throw.
 */
using OfficeOpenXml.Drawing.Chart;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class ChartViewModel : ChartFontStyleViewModel
    {
        public ChartViewModel()
        {
            // A new view model starts with non-null options and empty series and category lists.
            Options = new ChartOptionsViewModel();
            Series = new List<ChartDataSetViewModel>(); 
            Categories = new List<ChartCategoryViewModel>();
        }
        public string Id { get; set; }
        public string ChartType { get; set; }
        public string ColorPalette { get; set; }
        public string DataSource { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public int LegendPosition { get; set; }
        public bool MixedMode { get; set; }
        public string OriginalChartType { get; set; }
        public bool ShowChart { get; set; }
        public ChartOptionsViewModel Options { get; set; }
        public List<ChartDataSetViewModel> Series { get; set; }
        public List<ChartCategoryViewModel> Categories { get; set; }

        [JsonIgnore]
        public eChartType ExcelChartType { get { return GetExcelChartType(); } }
        [JsonIgnore]
        public string ExcelXAxisAddress { get { return GetXAxisAddress(); } }
        [JsonIgnore]
        public int ExcelDataLastRow { get { return GetDataLastRow(); } }
        [JsonIgnore]
        public int ExcelDataFirstRow { get { return GeTDataFirstRow(); } }

        /// <summary>
        /// Chooses the EPPlus type from OriginalChartType, not ChartType. Null or any unlisted
        /// string gives a clustered column.
        /// </summary>
        private eChartType GetExcelChartType()
        {
            switch (OriginalChartType)
            {
                case "column":
                    return eChartType.ColumnClustered;                   
                                       
                case "bar":
                    return eChartType.BarClustered;
                    
                case "area":
                    return eChartType.Area;
                
                case "line":
                    return eChartType.Line;
                
                case "pie":
                    return eChartType.Pie;
                
                default:
                    return eChartType.ColumnClustered;                    
            }
        }

        /// <summary>
        /// Builds the category axis range from the first column, starting one row below the first
        /// row. For example, "[A1:C10]" becomes "A1:C10", which splits into "A1" and "C10". The
        /// column is "A", the first row 1 and the last row 10, so the result is "A2:A10".
        /// </summary>
        private string GetXAxisAddress()
        {
            string[] address = DataSource.Replace("[", "").Replace("]", "").Split(':');
            string colum = String.Join("", address[0].TakeWhile(Char.IsLetter));
            string secondRowIndex = String.Join("", address[0].SkipWhile(Char.IsLetter).TakeWhile(Char.IsDigit));
            string lastRow = String.Join("", address[1].TakeWhile(Char.IsLetter));
            string lastRowIndex = String.Join("", address[1].SkipWhile(Char.IsLetter).TakeWhile(Char.IsDigit));
            return string.Format("{0}{1}:{2}{3}", colum, int.Parse(secondRowIndex) + 1, colum, lastRowIndex);
        }

        /// <summary>
        /// Row digits of the end cell: "[A1:C10]" gives 10.
        /// </summary>
        private int GetDataLastRow ()
        {
            string[] address = DataSource.Replace("[", "").Replace("]", "").Split(':');
            return int.Parse(String.Join("", address[1].SkipWhile(Char.IsLetter).TakeWhile(Char.IsDigit)) ?? "");
        }

        /// <summary>
        /// Row digits of the start cell plus one, skipping the header row: "[A1:C10]" gives 2.
        /// </summary>
        private int GeTDataFirstRow ()
        {
            string[] address = DataSource.Replace("[", "").Replace("]", "").Split(':');
            return int.Parse(String.Join("", address[0].SkipWhile(Char.IsLetter).TakeWhile(Char.IsDigit)) ?? "") + 1;
        }
    }
}

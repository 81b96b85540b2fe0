/*
 * A chart series described by a cell address, a color and a type string. The type and address are
 * turned into two values that EPPlus can use. Both are computed on every read and left out of JSON
 * output, so they always follow the current Type and Address.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ChartDataSetViewModel
    {
        public string Address { get; set; }
        public string Color { get; set; }
        public bool Enable { get; set; }
        public bool Fill { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public int TypeNumber { get; set; }

        [JsonIgnore]
        public string ColumnName { get { return GetColumn(); } }
        [JsonIgnore]
        public OfficeOpenXml.Drawing.Chart.eChartType SeriesChartType { get { return GetSeriesChartType(); } }

        /// <summary>
        /// Takes the leading letters of Address as the column name, so "B2:B10" gives "B" and "AA5"
        /// gives "AA". An address that begins with a digit gives an empty string.
        /// </summary>
        private string GetColumn()
        {
            return String.Join("", Address.TakeWhile(Char.IsLetter)) ?? "";
        }

        /// <summary>
        /// Maps the series type string to an EPPlus chart type. Null or any unlisted string falls
        /// back to a clustered column.
        /// </summary>
        private OfficeOpenXml.Drawing.Chart.eChartType GetSeriesChartType()
        {
            switch (Type)
            {
                case "column":
                    return OfficeOpenXml.Drawing.Chart.eChartType.ColumnClustered;

                case "bar":
                    return OfficeOpenXml.Drawing.Chart.eChartType.BarClustered;

                case "area":
                    return OfficeOpenXml.Drawing.Chart.eChartType.Area;

                case "line":
                    return OfficeOpenXml.Drawing.Chart.eChartType.Line;

                case "pie":
                    return OfficeOpenXml.Drawing.Chart.eChartType.Pie;

                default:
                    return OfficeOpenXml.Drawing.Chart.eChartType.ColumnClustered;
            }
        }
    }
}

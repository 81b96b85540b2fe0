/*
 * Holds a report template's grid content, with sizes, cells, hidden rows and columns, charts,
 * bindings and property blocks each stored as a JSON string. Every calculated property parses its
 * string afresh on each read, and each Update method serializes its argument back into the
 * matching field. Edits to a returned object therefore persist only when it is passed through the
 * matching Update method. Rows and charts use the shared _setting options in both directions,
 * while the other fields use default settings.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class ReportContent : CreateInfoBase, ISqlEntity
    {
        #region public Props

        /// <summary>
        /// The key is also the foreign key to ReportTemplate, so each template has at most one
        /// content row, sharing its id.
        /// </summary>
        [Key]
        [ForeignKey("ReportTemplate")]
        public int ReportTemplateId { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public string ColumnsWidth { get; set; }
        public string CellsContent { get; set; }
        public string HiddenRowList { get; set; }
        public string HiddenColList { get; set; }
        public string TotalCostProperty { get; set; }
        public string FinancialProperty { get; set; }
        public string Summary { get; set; }
        public string Binds { get; set; }
        public bool Linked { get; set; }
        public string Charts { get; set; }
        public string MergedCells { get; set; }


        public virtual ReportTemplate ReportTemplate { get; set; }

        #endregion


        #region CalculatedProps

        /// <summary>
        /// IgnoreAndPopulate omits members equal to their default when writing and fills defaults
        /// when reading, and NullValueHandling.Ignore drops null members, which keeps the cell and
        /// chart JSON compact.
        /// </summary>
        [NotMapped]
        private readonly JsonSerializerSettings _setting = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
            NullValueHandling = NullValueHandling.Ignore
        };

        [NotMapped]
        public List<TableTemplateRow> ReportRows
        {
            get { return CellsContent.ListFromJson<TableTemplateRow>(_setting); }
        }

        [NotMapped]
        public List<Chart> ChartList
        {
            get { return Charts.ListFromJson<Chart>(_setting); }
        }

        [NotMapped]
        public List<CellSize> ColsWidth
        {
            get { return ColumnsWidth.ListFromJson<CellSize>(); }
        }

        [NotMapped]
        public List<int> HiddenRows
        {
            get { return HiddenRowList.ListFromJson<int>(); }
        }

        [NotMapped]
        public List<int> HiddenCols
        {
            get { return HiddenColList.ListFromJson<int>(); }
        }


        [NotMapped]
        public TotalCostProperties TotalCostProperties
        {
            get
            {
                // A null or empty string yields null rather than an empty object, so callers must
                // check for null.
                if (!string.IsNullOrEmpty(TotalCostProperty))
                    return JsonConvert.DeserializeObject<TotalCostProperties>(TotalCostProperty);
                return null;

            }
        }

        [NotMapped]
        public FinancialProperties FinancialProperties
        {
            get
            {
                // Unlike the total-cost and summary getters, this check also treats a
                // whitespace-only string as absent.
                if (!string.IsNullOrWhiteSpace(FinancialProperty))
                    return JsonConvert.DeserializeObject<FinancialProperties>(FinancialProperty);
                return null;
            }
        }

        [NotMapped]
        public ReportContentSummary ContentSummary
        {
            get
            {
                if (!string.IsNullOrEmpty(Summary))
                    return JsonConvert.DeserializeObject<ReportContentSummary>(Summary);
                return null;
            }
        }

        [NotMapped]
        public List<CellBind> CellBinds
        {
            get
            {
                // An empty or null Binds string returns null, not an empty list.
                if (!string.IsNullOrEmpty(Binds))
                    return Binds.ListFromJson<CellBind>();
                return null;
            }
        }

        #endregion


        #region public Methods

        public void UpdateRows(List<TableTemplateRow> model)
        {
            // Serializes with _setting so the stored rows match what ReportRows reads back with
            // the same options.
            var serializeObject = JsonConverter.ListToJson(model, _setting);
            CellsContent = serializeObject;
        }
        public void UpdateCharts(List<Chart> charts)
        {
            var serializeObject = JsonConverter.ListToJson(charts, _setting);
            Charts = serializeObject;
        }
        public void UpdateWidthes(List<CellSize> model)
        {
            var serializeObject = JsonConverter.ListToJson(model);
            ColumnsWidth = serializeObject;
        }
        public void UpdateHiddenRows(List<int> rows)
        {
            var serializeObject = JsonConverter.ListToJson(rows);
            HiddenRowList = serializeObject;
        }
        public void UpdateHiddenCols(List<int> cols)
        {
            var serializeObject = JsonConverter.ListToJson(cols);
            HiddenColList = serializeObject;
        }
        public void UpdateTotalCostProperties(TotalCostProperties properties)
        {
            // Null clears the field to an empty string, which the TotalCostProperties getter then
            // reads as null.
            if (properties == null)
            {
                TotalCostProperty = String.Empty;
                return;
            }
            // A group column with Id 0 is dropped before saving; this changes the caller's object
            // as well as the stored JSON.
            if (properties.GroupColumn != null && properties.GroupColumn.Id == 0)
                properties.GroupColumn = null;
            TotalCostProperty = JsonConvert.SerializeObject(properties);
        }
        public void UpdateFinancialProperties(FinancialProperties properties)
        {
            // Properties whose sort column has Id 0 are stored as empty, so the getter returns
            // null for them, just as it does for null input.
            if (properties == null || properties.SortColumn.Id == 0)
            {
                FinancialProperty = String.Empty;
                return;
            }
            FinancialProperty = JsonConvert.SerializeObject(properties);
        }
        public void UpdateSummary(ReportContentSummary summary)
        {
            // Null becomes an empty string, which ContentSummary reads back as null.
            Summary = summary == null
                ? string.Empty
                : JsonConvert.SerializeObject(summary);
        }
        public void UpdateBinds(List<CellBind> binds)
        {
            // Null becomes an empty string, which CellBinds reads back as null.
            Binds = binds == null
                ? string.Empty
                : JsonConvert.SerializeObject(binds);
        }

        #endregion
    }
}

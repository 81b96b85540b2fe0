/*
 * Defines two row shapes for a template grid. TableTemplateRow is validated through
 * FluentValidation's Validator attribute by TableTemplateRowValidator and serializes as "rr", "rh"
 * and "rc" with TableTemplateCell cells. TableTemplateRowViewModel holds view-model cells and adds
 * a RowBeforeSort number and row-kind flags, all kept out of JSON. Both constructors start
 * RowCells as an empty list rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FluentValidation.Attributes;
using Domino.ViewModels.Validators;

namespace Domino.ViewModels
{

    [Validator(typeof(TableTemplateRowValidator))]
    public class TableTemplateRow :
        ITableTemplateRow<TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>
    {
        public TableTemplateRow()
        {
            RowCells = new List<TableTemplateCell>();

        }
        [JsonProperty(PropertyName = "rr")]
        public int RowNumber { get; set; }
        /// <summary>
        /// DefaultValue does not assign Height, which stays null after construction.
        /// Newtonsoft.Json consults it only under a DefaultValueHandling setting.
        /// </summary>
        [JsonProperty(PropertyName = "rh")]
        [DefaultValue("30px")]
        public string Height { get; set; }
        [JsonProperty(PropertyName = "rc")]
        public List<TableTemplateCell> RowCells { get; set; }
    }

    public class TableTemplateRowViewModel :
        ITableTemplateRow<TableTemplateCellViewModel, TableTemplateCellStyleViewModel, TableTemplateCellParamViewModel, CellInfoViewModel>
    {
        public TableTemplateRowViewModel()
        {
            RowCells = new List<TableTemplateCellViewModel>();

        }
        /// <summary>
        /// Rows built by InitializeRows number from 1.
        /// </summary>
        public int RowNumber { get; set; }
        public string Height { get; set; }
        public List<TableTemplateCellViewModel> RowCells { get; set; }
        /// <summary>
        /// Excluded from JSON along with the Is flags below, so these values exist only in memory.
        /// </summary>
        [JsonIgnore]
        public int RowBeforeSort { get; set; }
        [JsonIgnore]
        public bool IsData { get; set; }
        [JsonIgnore]
        public bool IsGSum { get; set; }
        [JsonIgnore]
        public bool IsCSum { get; set; }
        [JsonIgnore]
        public bool IsRepeated { get; set; }
        [JsonIgnore]
        public bool IsGProject { get; set; }
        [JsonIgnore]
        public bool IsGInfoBox { get; set; }
        [JsonIgnore]
        public bool IsGCalculate { get; set; }
    }
}

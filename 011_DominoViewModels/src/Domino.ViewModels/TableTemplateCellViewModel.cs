/*
 * Represents one cell of a report table template at runtime. A cell is placed by row and column
 * and carries display text, a raw Value expression, style, numeric params and linked info.
 * GetValueType classifies Value into a kind such as formula, bind or constant, and CellValueType
 * re-runs that check on every read. During output, SetOriginalValue turns Text into a decimal.
 * SetSignedValue and the SetExcelValue overloads then derive scaled, rounded values from that
 * decimal. Members marked [JsonIgnore] hold these per-run results and are not serialized.
 */
#region References

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domino.Utility.Extensions;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Domino.ViewModels.Utility;

#endregion

namespace Domino.ViewModels
{ 
    public class TableTemplateCellViewModel : Contracts.ITableTemplateCell<TableTemplateCellStyleViewModel, TableTemplateCellParamViewModel, CellInfoViewModel>
    {
        /// <summary>
        /// Both lists start empty, but their setters accept null, which is why ExcelComment still
        /// checks CellInfos for null.
        /// </summary>
        public TableTemplateCellViewModel()
        {
            CellInfos = new List<CellInfoViewModel>();
            CellsInFormula = new List<string>();
        }

        public int Row { get; set; }
        public int Col { get; set; }
        public string Address { get; set; }
        public int ColSpan { get; set; }
        public int RowSpan { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
        public TableTemplateCellStyleViewModel Style { get; set; }
        public List<CellInfoViewModel> CellInfos { get; set; }
        public TableTemplateCellParamViewModel ExtraParams { get; set; }
        public CellConcept XbrlConcept { get; set; }
        public bool HasError { get; set; }
        public ReportTemplateSelectItem LinkedTemplate { get; set; }
        public string Tag { get; set; }
        [JsonProperty("desc")]
        public string Description { get; set; }
        public string OldAddress { get; set; }

        /// <summary>
        /// Values computed while a report is produced; they are never written to or read from JSON.
        /// </summary>
        [JsonIgnore] public string AddressBeforeSort { get; set; }
        [JsonIgnore] public int RowBeforeSort { get; set; }
        [JsonIgnore] public decimal OriginalValue { get; set; }
        [JsonIgnore] public decimal? SignedValue { get; set; }
        [JsonIgnore] public string CreditorValue { get; set; }
        [JsonIgnore] public string DebtorValue { get; set; }
        [JsonIgnore] public object ExcelValue { get; set; }
        [JsonIgnore] public string CellStyle { get; set; }
        [JsonIgnore] public bool Postpone { get; set; }
        [JsonIgnore] public int? Consolidated { get; set; }
        [JsonIgnore] public int? ColumnId { get; set; }
        [JsonIgnore] public string CellClass { get; set; }
        /// <summary>
        /// No stored field: every read calls GetValueType, so the result follows the current Text
        /// and Value.
        /// </summary>
        [JsonIgnore] public CellValueType CellValueType => GetValueType();
        [JsonIgnore] public List<string> CellsInFormula { get; set; }        
        /// <summary>
        /// With no CellInfos this returns Description alone. Otherwise it returns Description, a
        /// newline, then the first info's Title. Example: Description "Sales" and Title "Revenue"
        /// give "Sales\nRevenue".
        /// </summary>
        [JsonIgnore] public string ExcelComment {
            get
            {
                var comment = string.Empty;
                if (CellInfos == null || !CellInfos.Any())
                    return Description;
                var firstElement = CellInfos.FirstOrDefault();
                comment = $"{Description}\n{firstElement?.Title}";
                return comment;
            }
        }

        /// <summary>
        /// Resets spans to 1, clears Text and Value, and attaches a fresh style and param object.
        /// Row, Col and Address are left as they were.
        /// </summary>
        public void Initialize(DefaultTemplateStyleModel defaultStyle = null)
        {
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyleViewModel();
            ExtraParams = new TableTemplateCellParamViewModel();
        }

        /// <summary>
        /// Col and Row are assigned first, so BuildCellAddress, which receives this cell, sees the
        /// new position.
        /// </summary>
        public void Initialize(int row, int col, AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {
            Col = col;
            Row = row;
            Address = this.BuildCellAddress();
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyleViewModel();
            ExtraParams = new TableTemplateCellParamViewModel();
            // The account type default must be applied after ExtraParams is replaced on the line
            // above, or it would be lost with the old object.
            ExtraParams.SetDefaultAccountType(templateAccountType);
        }

        /// <summary>
        /// Detects and returns the type of the cell value
        /// </summary>
        /// <returns>Cell Value Type, or Blank when nothing is detected</returns>
        public CellValueType GetValueType()
        {
            if (string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Value))
                return CellValueType.Blank;

            if (!string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Value))
                return CellValueType.TextAsIs;

            if (string.IsNullOrEmpty(Value))
                return CellValueType.Blank;

            if (Value.IsTreeNode())
                return CellValueType.TreeNode;

            if (Value.IsLinked())
                return CellValueType.Bind;

            if (Value.IsFunction())
                return CellValueType.Function;

            if (Value.IsFormula())           
                return CellValueType.Formula;

            if (Value.IsConstant())
                return CellValueType.Constant;

            if (Value.IsConsolidated())
                return CellValueType.Consolidated;

            if(Value.IsTreeNodeName())
                return CellValueType.TreeNodeName;

            return CellValueType.Blank;
        }

        /// <summary>
        /// Clean unrelated value baseed on template company type
        /// </summary>
        /// <param name="companyType">Template company type</param>
        public void CleanUnrelatedValue(CompanyType companyType)
        {
            if (companyType == CompanyType.Constituent)
                return;
            if (companyType != CompanyType.Subsidiary)
                return;
            if (Value.IsConsolidated())
                Value = "";
        }

        /// <summary>
        /// Set the Original value of the cell based on the Text
        /// </summary>
        public void SetOriginalValue()
        {
            Text = Text.ApplyNumberRules();
            if (string.IsNullOrEmpty(Text))
                OriginalValue = 0;
            else if (!Text.IsNumber())
                OriginalValue = 0;
            else
                OriginalValue = decimal.Parse(Text, NumberStyles.Number | NumberStyles.AllowExponent);
            if(OriginalValue == decimal.Zero)
                return;

            if (ExtraParams.ValueDisplay != ValueDisplay.Reversed)
                return;

            OriginalValue = OriginalValue = OriginalValue * decimal.MinusOne;
        }

        /// <summary>
        /// Set the value of the cell based on the Report
        /// </summary>
        /// <param name="amountType">Amount type of the Report</param>
        public void SetSignedValue(AmountType amountType)
        {
            if (CellValueType == CellValueType.Constant)
                return;

            if (OriginalValue == decimal.Zero)
            {
                SignedValue = decimal.Zero;
                return;
            }

            SignedValue = ExtraParams.DataType == CellDataTypes.Number && amountType == AmountType.MillionRials ? OriginalValue / 1000000 : OriginalValue;
            SignedValue = decimal.Round(SignedValue.Value, ExtraParams.Decimals);
        }

        /// <summary>
        /// Set the value of the cell based on the Text for Excel output
        /// </summary>
        public void SetExcelValue()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                ExcelValue = Text;
                return;
            }

            if (CellValueType == CellValueType.Constant)
            {
                ExcelValue = Text;
                return;
            }

            if (Text == "-" && ExtraParams.DataType != CellDataTypes.Text)
            {
                ExcelValue = 0;
                return;
            }

            if (!Text.IsNumber() && !Text.IsNumberWithComma())
            {
                ExcelValue = Text;
                return;
            }

            ExcelValue = OriginalValue;
        }

        /// <summary>
        /// Set the value of the cell based on the Text and Report for Excel output
        /// </summary>
        public void SetExcelValue(AmountType amountType)
        {
            if (string.IsNullOrWhiteSpace(Text))            
                return;
            
            if (CellValueType == CellValueType.Constant)            
                return;
            
            if (Text == "-" && ExtraParams.DataType != CellDataTypes.Text)            
                return;

            if (ExtraParams.DataType == CellDataTypes.Text)
                return;
            // Scaling matches SetSignedValue, but rounding goes through a culture-formatted "N"
            // string parsed back with decimal.Parse. Parse's default style accepts the group
            // separators that "N" inserts. Example: 2500000 in MillionRials with Decimals 1 gives
            // 2.5, formatted "2.5", stored as 2.5.
            var decimalValue = ExtraParams.DataType == CellDataTypes.Number && amountType == AmountType.MillionRials ? OriginalValue / 1000000 : OriginalValue;
            var decimalStyle = ExtraParams.Decimals != 0 ? $"N{ExtraParams.Decimals}" : "N0";
            var strResult = decimalValue.ToString(decimalStyle);
            ExcelValue = decimal.Parse(strResult);
        }

        /// <summary>
        /// Only text colour, font family, font size and alignment that are null or whitespace are
        /// filled from defaultStyle; any explicit value is kept. Bold, border and background fields
        /// are never touched.
        /// </summary>
        public void FillMissingStyles(DefaultTemplateStyleModel defaultStyle)
        {
            if (defaultStyle == null || Style == null)
                return;
            Style.TextColor = string.IsNullOrWhiteSpace(Style.TextColor) ? defaultStyle.TextColor : Style.TextColor;
            Style.TextFontFamily = string.IsNullOrWhiteSpace(Style.TextFontFamily) ? defaultStyle.TextFontFamily : Style.TextFontFamily;
            Style.TextFontSize = string.IsNullOrWhiteSpace(Style.TextFontSize) ? defaultStyle.TextFontSize : Style.TextFontSize;
            Style.TextAlign = string.IsNullOrWhiteSpace(Style.TextAlign) ? defaultStyle.Align : Style.TextAlign;
        }
    }
}

/*
 * One cell of a table template, serialized with short JSON keys and validated by
 * TableTemplateCellValidator through the Validator attribute. Each constructor forwards to the
 * matching Initialize overload, which resets spans, text, value, style, extra parameters and
 * infos; overloads taking a row and column also build the address and apply the template account
 * type. GetValueType classifies the cell from Text and Value, and CleanUnrelatedValue drops values
 * that do not fit a company type.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Domino.ViewModels
{
    [Validator(typeof(Validators.TableTemplateCellValidator))]
    public class TableTemplateCell : ITableTemplateCell<TableTemplateCellStyle, TableTemplateCellParam, CellInfo>
    {
        /// <summary>
        /// Chosen for new TableTemplateCell(); the optional-argument overload below is used only
        /// when an argument is passed.
        /// </summary>
        public TableTemplateCell()
        {
            Initialize();
        }
        public TableTemplateCell(DefaultTemplateStyleModel defaultStyle = null)
        {
            Initialize(defaultStyle);
        }

        /// <summary>
        /// The two minus flags are passed on to the TableTemplateCellParam constructor.
        /// </summary>
        public TableTemplateCell(bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            Initialize(minusRedText, minusParenthese, defaultStyle);
        }
        public TableTemplateCell(int row, int col, AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {

            Initialize(row, col, templateAccountType, defaultStyle);
        }
        public TableTemplateCell(int row, int col, AccountType templateAccountType, bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            Initialize(row, col, templateAccountType, minusRedText, minusParenthese, defaultStyle);
        }

        [JsonProperty("cr")]
        public int Row { get; set; }
        [JsonProperty("cc")]
        public int Col { get; set; }
        [JsonProperty("ca")]
        public string Address { get; set; }

        /// <summary>
        /// The DefaultValue attributes match what Initialize assigns, and the parameterless
        /// constructor runs Initialize, so a cell serialized without defaults reads back with spans
        /// of 1 and empty strings.
        /// </summary>
        [DefaultValue(1)]
        [JsonProperty("ccp")]
        public int ColSpan { get; set; }
        [JsonProperty("crs")]
        [DefaultValue(1)]
        public int RowSpan { get; set; }
        [JsonProperty("ct")]
        [DefaultValue("")]
        public string Text { get; set; }
        [JsonProperty("cv")]
        [DefaultValue("")]
        public string Value { get; set; }
        [JsonProperty("cs")]
        public TableTemplateCellStyle Style { get; set; }
        [JsonProperty("ci")]
        public List<CellInfo> CellInfos { get; set; }
        [JsonProperty("cep")]
        public TableTemplateCellParam ExtraParams { get; set; }
        [JsonProperty("che")]
        [DefaultValue(false)]
        public bool HasError { get; set; }
        [JsonProperty("ctg")]
        [DefaultValue("")]
        public string Tag { get; set; }
        
        [JsonProperty("cd")]
        [DefaultValue("")]
        public string Description { get; set; }

        /// <summary>
        /// Used by the parameterless and default-style constructors; the style is built from
        /// defaultStyle, which may be null.
        /// </summary>
        public void Initialize(DefaultTemplateStyleModel defaultStyle = null)
        {
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyle(defaultStyle);
            ExtraParams = new TableTemplateCellParam();
            CellInfos = new List<CellInfo>();
        }

        public void Initialize(bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyle(defaultStyle);
            ExtraParams = new TableTemplateCellParam(minusRedText, minusParenthese);
            CellInfos = new List<CellInfo>();
        }

        public void Initialize(int row, int col, AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null)
        {
            Col = col;
            Row = row;
            // Row and Col are set first because the address is built from this cell.
            Address = this.BuildCellAddress();
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyle(defaultStyle);
            ExtraParams = new TableTemplateCellParam();
            CellInfos = new List<CellInfo>();
            // Runs after ExtraParams is replaced above, so the account type and value display
            // settings land on the new parameter object.
            ExtraParams.SetDefaultAccountType(templateAccountType).SetValueDisplay();
        }

        public void Initialize(int row, int col, AccountType templateAccountType, bool minusRedText, bool minusParenthese, DefaultTemplateStyleModel defaultStyle = null)
        {
            Col = col;
            Row = row;
            Address = this.BuildCellAddress();
            ColSpan = 1;
            RowSpan = 1;
            Text = "";
            Value = "";
            Style = new TableTemplateCellStyle(defaultStyle);
            ExtraParams = new TableTemplateCellParam(minusRedText, minusParenthese);
            CellInfos = new List<CellInfo>();
            ExtraParams.SetDefaultAccountType(templateAccountType).SetValueDisplay();
        }

        /// <summary>
        /// Checks run in order and the first match wins, so a value matching several predicates
        /// gets the earliest type. Text alone gives Text; once Value is set it decides the type and
        /// Text is ignored; a value matching no predicate is Empty. Example: Text "Total" with
        /// Value "" gives Text.
        /// </summary>
        public CellValueType GetValueType()
        {
            if (string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Value)) return CellValueType.Empty;
            if (!string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Value)) return CellValueType.Text;
            if (string.IsNullOrEmpty(Value)) return CellValueType.Empty;
            if (Value.IsTreeNode()) return CellValueType.Tree;
            if (Value.IsLinked()) return CellValueType.Linked;
            if (Value.IsFunction()) return CellValueType.Function;
            if (Value.IsFormula()) return CellValueType.Formula;
            if (Value.IsConstant()) return CellValueType.Constant;
            if (Value.IsConsolidated()) return CellValueType.Consolidated;
            return CellValueType.Empty;
        }

        /// <summary>
        /// For a normal company a consolidated value is cleared along with its infos; other company
        /// types keep the value.
        /// </summary>
        public void CleanUnrelatedValue(CompanyType companyType)
        {
            switch (companyType)
            {
                case CompanyType.IntegratorCompany:
                    break;
                case CompanyType.NormalCompany:
                    if (Value.IsConsolidated())
                    {
                        Value = "";
                        CellInfos = new List<CellInfo>();
                    }
                    break;
            }

            // For any company type, a blank value, including one just cleared, leaves no cell
            // infos behind.
            if (string.IsNullOrWhiteSpace(Value))
            {
                CellInfos = new List<CellInfo>();
            }
        }
    }
}

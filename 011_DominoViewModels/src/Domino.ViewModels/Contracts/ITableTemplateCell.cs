using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    /// <summary>
    /// One template cell. TS, TP and TI need parameterless constructors so implementations can
    /// create style, params and info objects themselves.
    /// </summary>
    public interface ITableTemplateCell<TS, TP, TI>
        where TS : ITableTemplateCellStyle, new()
        where TP : ITableTemplateCellParam, new()
        where TI : ICellInfo, new()
    {
        int Row { get; set; }
        int Col { get; set; }
        string Address { get; set; }

        /*Merged Cells*/
        int ColSpan { get; set; }
        /// <summary>
        /// ColSpan and RowSpan describe a merged area that starts at Row and Col.
        /// </summary>
        int RowSpan { get; set; }

        /*Data to show in UI*/
        string Text { get; set; }

        /*Data Will Sent To Excel or Evaluated For Calculation*/
        string Value { get; set; }
        TS Style { get; set; }

        List<TI> CellInfos { get; set; }
        TP ExtraParams { get; set; }

        bool HasError { get; set; }

        string Tag { get; set; }
        string Description { get; set; }

        void Initialize(DefaultTemplateStyleModel defaultStyle = null);

        /// <summary>
        /// Also assigns the cell position and the template account type; defaultStyle may be null.
        /// </summary>
        void Initialize(int row, int col, AccountType templateAccountType, DefaultTemplateStyleModel defaultStyle = null);

        /*نوع مقدار همین سلول رو برمی گرداند*/
        CellValueType GetValueType();

        void CleanUnrelatedValue(CompanyType companyType);
    }
}

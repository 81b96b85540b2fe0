using System.Linq;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// نوع سلول های قالب گزارش، از روی اطلاعات سلول (CellInfos) و مقدار آن
    /// </summary>
    internal static class ReportCellExtensions
    {
        /// <summary>
        /// نوع اطلاعات اصلی سلول (اولین CellInfo)
        /// </summary>
        public static CellInfoType GetCellInfoType<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            return cell.CellInfos?.FirstOrDefault()?.Type ?? CellInfoType.None;
        }

        /// <summary>
        /// سلولی که مقدارش از سلول قالب دیگری لینک شده است
        /// </summary>
        public static bool IsLinker<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            return cell.GetValueType() == CellValueType.Linked;
        }

        /// <summary>
        /// سلولی که مقدارش گره (های) درخت است
        /// </summary>
        public static bool IsNodeParsableCell<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            return cell.GetValueType() == CellValueType.Tree;
        }

        /// <summary>
        /// سلولی که مقدارش به آدرس سلول های دیگر ارجاع می دهد (فرمول یا تابع)
        /// </summary>
        public static bool IsAddressParsableCell<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            var valueType = cell.GetValueType();
            return valueType == CellValueType.Formula || valueType == CellValueType.Function;
        }

        /// <summary>
        /// منبع لینک سلول حذف شده است: سلول دیگر منبع لینک نیست و برچسبش برداشته می شود
        /// </summary>
        public static void ApplyFormulaInLinkSource<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            cell.Tag = null;
        }
    }
}

using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels.Utility
{
    /// <summary>
    /// Table Template Extensions.
    /// This extensions is responsible to build data for table-templates.
    /// </summary>
    public static class TableTemplateExtensions
    {
        #region Methods

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="oldAccountType">Old account type.</param>
        /// <param name="newAccountType">New account type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        public static TableTemplateData RefreshAccountType(this TableTemplateData data,
                    AccountType oldAccountType, AccountType newAccountType)
            => data.RefreshAccountType<TableTemplateData, TableTemplateRow,
                 TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>(oldAccountType, newAccountType);

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="oldAccountType">Old account type.</param>
        /// <param name="newAccountType">New account type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        public static TableTemplateDataViewModel RefreshAccountType(this TableTemplateDataViewModel data,
                    AccountType oldAccountType, AccountType newAccountType)
            => data.RefreshAccountType<TableTemplateDataViewModel, TableTemplateRowViewModel,
                 TableTemplateCellViewModel, TableTemplateCellStyleViewModel,
                 TableTemplateCellParamViewModel, CellInfoViewModel>(oldAccountType, newAccountType);

        /// <summary>
        /// Fix to prepare Report Template Data to query.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="templateAccountType">Template account type.</param>
        /// <param name="companyType">Company type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        public static TableTemplateData FixOldData(this TableTemplateData data,
                    AccountType templateAccountType, CompanyType companyType)
            => data.FixOldData<TableTemplateData, TableTemplateRow,
                 TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>(templateAccountType, companyType);

        /// <summary>
        /// Fix to prepare Report Template Data View Model to query.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="templateAccountType">Template account type.</param>
        /// <param name="companyType">Company type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        public static TableTemplateDataViewModel FixOldData(this TableTemplateDataViewModel data,
                    AccountType templateAccountType, CompanyType companyType)
            => data.FixOldData<TableTemplateDataViewModel, TableTemplateRowViewModel,
                 TableTemplateCellViewModel, TableTemplateCellStyleViewModel,
                 TableTemplateCellParamViewModel, CellInfoViewModel>(templateAccountType, companyType);

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateData.</typeparam>
        /// <typeparam name="TR">type of ITableTemplateRow.</typeparam>
        /// <typeparam name="TC">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="data">The data.</param>
        /// <param name="oldAccountType">Old account type.</param>
        /// <param name="newAccountType">New account type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        private static T RefreshAccountType<T, TR, TC, TS, TP, TI>(this T data, AccountType oldAccountType, AccountType newAccountType)
            where T : ITableTemplateData<TR, TC, TS, TP, TI>, new()
            where TR : ITableTemplateRow<TC, TS, TP, TI>, new()
            where TC : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // The rows are changed in place, and the same data instance is returned, not a copy.
            data.ReportRows.ForEach(row => row.RefreshAccountType<TR, TC, TS, TP, TI>(oldAccountType, newAccountType));
            return data;
        }

        /// <summary>
        /// Fix to prepare Report Template Data to query.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateData.</typeparam>
        /// <typeparam name="TR">type of ITableTemplateRow.</typeparam>
        /// <typeparam name="TC">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="data">The data.</param>
        /// <param name="templateAccountType">Template account type.</param>
        /// <param name="companyType">Company type.</param>
        /// <returns>
        /// Updated TableTemplateData.
        /// </returns>
        private static T FixOldData<T, TR, TC, TS, TP, TI>(this T data, AccountType templateAccountType, CompanyType companyType)
            where T : ITableTemplateData<TR, TC, TS, TP, TI>, new()
            where TR : class, ITableTemplateRow<TC, TS, TP, TI>, new()
            where TC : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // A group column with Id 0 counts as unset and is cleared to null, so later code sees
            // either null or a real column.
            if (data.TotalCostProperties?.GroupColumn != null && data.TotalCostProperties.GroupColumn.Id == 0)
            {
                data.TotalCostProperties.GroupColumn = null;
            }

            // After this step FinancialProperties is never null, even for data saved without it.
            if (data.FinancialProperties == null)
            {
                data.FinancialProperties = new FinancialProperties();
            }

            foreach (var row in data.ReportRows)
            {
                // Every cell of every row is prepared in place, and the same instance is returned.
                row.FixOldData<TR, TC, TS, TP, TI>(templateAccountType, companyType);
            }

            return data;
        }

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateRow.</typeparam>
        /// <typeparam name="TC">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="row">The row.</param>
        /// <param name="oldAccountType">Old account type.</param>
        /// <param name="newAccountType">New account type.</param>
        /// <returns>
        /// Updated row.
        /// </returns>
        private static T RefreshAccountType<T, TC, TS, TP, TI>(this T row, AccountType oldAccountType, AccountType newAccountType)
            where T : ITableTemplateRow<TC, TS, TP, TI>, new()
            where TC : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            row.RowCells.ForEach(cell => cell.RefreshAccountType<TC, TS, TP, TI>(oldAccountType, newAccountType));
            return row;
        }

        /// <summary>
        /// Fix to prepare Report Template Data to query.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateRow.</typeparam>
        /// <typeparam name="TC">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="row">The row.</param>
        /// <param name="templateAccountType">Template account type.</param>
        /// <param name="companyType">Company type.</param>
        /// <returns>
        /// Updated row.
        /// </returns>
        private static T FixOldData<T, TC, TS, TP, TI>(this T row, AccountType templateAccountType, CompanyType companyType)
            where T : ITableTemplateRow<TC, TS, TP, TI>, new()
            where TC : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            foreach (var cell in row.RowCells)
            {
                // Order matters here. FixFontFamily runs first so that Style is non-null for every
                // later step. FillCellInfoTypes leaves existing non-empty CellInfos as they are.
                // ExtraParams must not be null, because both the account type step and the value
                // display step read it directly.
                cell.FixFontFamily<TC, TS, TP, TI>()
                    .FillCellInfoTypes<TC, TS, TP, TI>()
                    .SetDefaultAccountType<TC, TS, TP, TI>(templateAccountType)
                    .SetValueDisplay<TC, TS, TP, TI>()
                    .CleanUnrelatedValue(companyType);
            }

            return row;
        }

        /// <summary>
        /// Builds the cell address.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>
        /// The cell address.
        /// </returns>
        public static string BuildCellAddress(this TableTemplateCell cell) => cell.BuildCellAddress<TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>();

        /// <summary>
        /// Builds the cell address.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>
        /// The cell address.
        /// </returns>
        public static string BuildCellAddress(this TableTemplateCellViewModel cell) => cell.BuildCellAddress<TableTemplateCellViewModel, TableTemplateCellStyleViewModel, TableTemplateCellParamViewModel, CellInfoViewModel>();

        /// <summary>
        /// Fill cell info types for old data type.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>Built cell</returns>
        public static TableTemplateCell FillCellInfoTypes(this TableTemplateCell cell) => cell.FillCellInfoTypes<TableTemplateCell, TableTemplateCellStyle, TableTemplateCellParam, CellInfo>();

        /// <summary>
        /// Fill cell info types for old data type.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <returns>Built cell</returns>
        public static TableTemplateCellViewModel FillCellInfoTypes(this TableTemplateCellViewModel cell) => cell.FillCellInfoTypes<TableTemplateCellViewModel, TableTemplateCellStyleViewModel, TableTemplateCellParamViewModel, CellInfoViewModel>();

        /// <summary>
        /// Builds the cell address.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <returns>
        /// The cell address.
        /// </returns>
        private static string BuildCellAddress<T, TS, TP, TI>(this T cell)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // Columns 1 to 26 give one character. Higher columns give two, each part counting 1 to
            // 26 instead of 0 to 25. Example: column 27 gives parts 1 and 1, and column 52 gives 2
            // and 0, which is corrected to 1 and 26. Only columns up to 702 keep the first part
            // within 26.
            if (cell.Col <= 26)
            {
                return $"{cell.Col.ToChar()}{cell.Row}";
            }
            else
            {
                var t1 = cell.Col / 26;
                var t2 = cell.Col % 26;
                // A zero remainder is the last column of a block, so one is borrowed from the
                // first part.
                if (t2 == 0)
                {
                    t1--;
                    t2 = 26;
                }

                return $"{t1.ToChar()}{t2.ToChar()}{cell.Row}";
            }
        }

        /// <summary>
        /// Sets the default type of the account.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <param name="templateAccountType">Type of the template account.</param>
        /// <returns>Built cell</returns>
        private static T SetDefaultAccountType<T, TS, TP, TI>(this T cell, AccountType templateAccountType)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // Precondition: ExtraParams is not null.
            cell.ExtraParams.SetDefaultAccountType(templateAccountType);
            return cell;
        }

        /// <summary>
        /// Sets the value display.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <returns>Built cell</returns>
        private static T SetValueDisplay<T, TS, TP, TI>(this T cell)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            cell.ExtraParams.SetValueDisplay();
            return cell;
        }

        /// <summary>
        /// Clears the unrelated data.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <param name="companyType">Type of the company.</param>
        /// <returns>ceil info.</returns>
        private static T CleanUnrelatedData<T, TS, TP, TI>(this T cell, CompanyType companyType)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            cell.CleanUnrelatedValue(companyType);
            return cell;
        }

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <param name="newAccountType">New account type.</param>
        /// <returns>parameter updated.</returns>
        private static T RefreshAccountType<T, TS, TP, TI>(this T cell, AccountType oldAccountType, AccountType newAccountType)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // Only a parameter whose account type equals oldAccountType changes; any other account
            // type is kept.
            cell.ExtraParams.RefreshAccountType(oldAccountType, newAccountType);
            return cell;
        }

        /// <summary>
        /// Fill cell info types for old data type.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <returns>Built cell</returns>
        private static T FillCellInfoTypes<T, TS, TP, TI>(this T cell)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // A non-empty list is never rebuilt, so this only fills cells saved without infos. A
            // null or empty list is replaced by a new one, which stays empty when Value is null or
            // empty.
            if (cell.CellInfos != null && cell.CellInfos.Any())
            {
                return cell;
            }
            cell.CellInfos = new List<TI>();

            if (!string.IsNullOrEmpty(cell.Value))
            {
                // The tree node check stands alone, so a tree node value can also get one of the
                // types below.
                if (cell.Value.IsTreeNode())
                {
                    cell.CellInfos.Add(new TI { Type = CellInfoType.TreeNode });
                }

                // From here on, the first matching check wins and the later ones are not tried.
                // Reordering these checks changes the result for a value that matches more than
                // one of them.
                if (cell.Value.IsTreeNodeName())
                {
                    cell.CellInfos.Add(new TI { Type = CellInfoType.TreeNodeName });
                }
                else if (cell.Value.IsLinked())
                {
                    cell.CellInfos.Add(new TI { Type = CellInfoType.LinkedData });
                }
                else if (cell.Value.IsFunction())
                {
                    cell.CellInfos.Add(new TI
                    {
                        Type = cell.Value.GetFunctionType()
                    });
                }
                else if (cell.Value.IsFormula())
                {
                    cell.CellInfos.Add(new TI { Type = CellInfoType.Formula });
                }
                else if (cell.Value.IsConstant())
                {
                    // A constant carries both its type and its value into the info.
                    var constant = cell.Value.GetConstantType();
                    cell.CellInfos.Add(new TI
                    {
                        Type = constant.Type,
                        Value = constant.Value,
                    });
                }
                else if (cell.Value.IsConsolidated())
                {
                    cell.CellInfos.Add(new TI
                    {
                        Type = CellInfoType.ConsolidatedData
                    });
                }
                else if (cell.Value.IsTableColumn())
                {
                    cell.CellInfos.Add(new TI
                    {
                        Type = CellInfoType.TableColumn
                    });
                }
            }

            return cell;
        }

        /// <summary>
        /// Fix font family. Like converting BTitr to Titr.
        /// </summary>
        /// <typeparam name="T">type of ITableTemplateCell.</typeparam>
        /// <typeparam name="TS">type of ITableTemplateCellStyle.</typeparam>
        /// <typeparam name="TP">type of ITableTemplateCellParam.</typeparam>
        /// <typeparam name="TI">type of ICellInfo.</typeparam>
        /// <param name="cell">The cell.</param>
        /// <returns> ceil info.</returns>
        private static T FixFontFamily<T, TS, TP, TI>(this T cell)
            where T : ITableTemplateCell<TS, TP, TI>, new()
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            // A missing style becomes a new default style and skips the font fix. After this,
            // Style is never null.
            if (cell.Style == null)
            {
                cell.Style = new TS();
            }
            else
            {
                cell.Style.FixFontFamily();
            }

            return cell;
        }

        /// <summary>
        /// Sets the default type of the account.
        /// </summary>
        /// <typeparam name="T">Type of param ITableTemplateCellParam.</typeparam>
        /// <param name="param">The parameter.</param>
        /// <param name="templateAccountType">Report account type.</param>
        /// <returns>parameter updated.</returns>
        public static T SetDefaultAccountType<T>(this T param, AccountType templateAccountType)
            where T : ITableTemplateCellParam
        {
            // None means the cell follows the template account type. Any explicit account type is
            // kept.
            param.AccountType =
                param.AccountType == AccountType.None ? templateAccountType : param.AccountType;

            return param;
        }

        /// <summary>
        /// Sets the value display.
        /// </summary>
        /// <typeparam name="T">Type of param ITableTemplateCellParam.</typeparam>
        /// <param name="param">The parameter.</param>
        /// <returns>parameter updated.</returns>
        public static T SetValueDisplay<T>(this T param)
            where T : ITableTemplateCellParam
        {
            // This carries the Negate flag over: only Normal with Negate true becomes Opposite.
            // Any other display takes precedence over Negate, and Negate itself is not cleared.
            param.ValueDisplay = param.ValueDisplay == ValueDisplay.Normal &&
                                 param.Negate.HasValue && param.Negate.Value
                ? ValueDisplay.Opposite
                : param.ValueDisplay;

            return param;
        }

        /// <summary>
        /// Refresh AccountType with a new value.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <param name="oldAccountType">Old account type.</param>
        /// <param name="newAccountType">New account type.</param>
        private static void RefreshAccountType(this ITableTemplateCellParam param, AccountType oldAccountType, AccountType newAccountType)
            => param.AccountType = param.AccountType == oldAccountType ? newAccountType : param.AccountType;



        /// <summary>
        /// Fix font family. Like converting BTitr to Titr.
        /// </summary>
        /// <param name="cellStyle">The cellStyle.</param>
        private static void FixFontFamily(this ITableTemplateCellStyle cellStyle)
        {
            // Strips one leading uppercase B from the family name, so BTitr gives Titr. Every name
            // starting with B is trimmed, and a name starting with BB loses only one B per call.
            if (!string.IsNullOrEmpty(cellStyle.TextFontFamily) && cellStyle.TextFontFamily.StartsWith("B"))
            {
                cellStyle.TextFontFamily = cellStyle.TextFontFamily.Substring(1);
            }
        }
        #endregion
    }
}

/*
 * Turns table-template cell data into display output. It builds inline CSS from a cell style,
 * formats a cell's numeric text according to its extra parameters, and parses template expressions
 * into cell types, constant texts, node ids, cell addresses and column references. Most of the
 * parsers rely on the private GetValue helper, which reads the text between the first pair of
 * single quotes, so those expressions must carry a quoted value, which several of them then parse
 * as an integer. The only shared state is a read-only table of named default styles, and none of
 * the methods needs another to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels.Utility
{
    public static class TableTemplateExtractorExtensions
    {
        /// <summary>
        /// Named preset styles read by GetStyleModel; keys must match exactly, since the dictionary
        /// uses the default case-sensitive ordinal string comparison.
        /// </summary>
        private static readonly Dictionary<string, TableTemplateCellStyle> DefaultStyleModels = new Dictionary<string, TableTemplateCellStyle>
        {
            {"customCellStyle_header",new TableTemplateCellStyle{BackColor = "#cecece",BorderWidth = "4px 0 4px 0", BorderStyle = "solid none solid none",BorderColor = "#808080 #ffffff #808080 #ffffff"}},
            {"customCellStyle_subTotal",new TableTemplateCellStyle{BackColor ="rgb(255, 184, 134)",TextBold = true,BorderWidth = "1px 0 1px 0",BorderStyle = "solid none solid none",BorderColor = "#ff842d #ffffff #ff842d #ffffff"}},
            {"customCellStyle_grandTotal",new TableTemplateCellStyle{BackColor ="rgb(255, 184, 134)",TextBold = true,BorderWidth = "1px 0 3px 0",BorderStyle = "solid none double none",BorderColor = "#ff842d #ffffff #ff842d #ffffff"}}
        };

        /// <summary>
        /// Builds a CSS declaration string by appending one property per set style value. A null
        /// model gives an empty string, while a non-null model always yields at least font-family,
        /// font-size, overflow and white-space, because those have fallbacks.
        /// </summary>
        public static string GenerateCellStyle(this ITableTemplateCellStyle model) 
        {
            if (model == null)
            {
                return string.Empty;
            }
            var cssText = "";
            // background color
            if (!string.IsNullOrEmpty(model.BackColor))
            {
                cssText += "background-color:" + model.BackColor+";";
            }
            //border
            if ((!string.IsNullOrEmpty(model.BorderWidth) && model.BorderWidth.Trim() != "0 0 0 0") ||
                (!string.IsNullOrEmpty(model.BorderStyle) && model.BorderStyle.Trim() != "none none none none") ||
                (!string.IsNullOrEmpty(model.BorderColor) && model.BorderColor.Trim() != "#000000 #000000 #000000 #000000"))
            {
                cssText += string.IsNullOrEmpty(model.BorderWidth) || model.BorderWidth.Trim() == "0 0 0 0"
                    ? "border-width:0;"
                    : "border-width:" + model.BorderWidth+" !important;";
                cssText += string.IsNullOrEmpty(model.BorderStyle) ||
                           model.BorderStyle.Trim() == "none none none none"
                    ? "border-style:none;"
                    : "border-style:" + model.BorderStyle+" !important;";
                cssText += string.IsNullOrEmpty(model.BorderColor) ||
                           model.BorderColor.Trim() == "#000000 #000000 #000000 #000000"
                    ? "border-color:#000;"
                    : "border-color:" + model.BorderColor+" !important;";
            }
            //text align
            if (!string.IsNullOrEmpty(model.TextAlign))
            {
                cssText += "text-align:" + model.TextAlign+";";
            }
            //text color
            if (!string.IsNullOrEmpty(model.TextColor))
            {
                cssText += "color:" + model.TextColor+";";
            }
            //text font family
            if (!string.IsNullOrEmpty(model.TextFontFamily))
            {
                cssText += "font-family:" + model.TextFontFamily + " ;";
            }
            else
            {
                cssText += "font-family:Nazanin ;";
            }
            //text bold
            if (model.TextBold)
            {
                cssText += "font-weight:bold;";
            }
            //text italic
            if (model.TextItalic)
            {
                cssText += "font-style:italic;";
            }
            //text font size
            if (!string.IsNullOrEmpty(model.TextFontSize))
            {
                cssText += "font-size:" + model.TextFontSize+";";
            }
            else
            {
                cssText += "font-size:11px;";
            }

            // TextWrap true produces nowrap and false produces normal wrapping; overflow is hidden
            // either way.
            if (model.TextWrap)
            {
                cssText += "overflow: hidden; white-space: nowrap;";
            }
            else
            {
                cssText += "overflow: hidden; white-space: normal;";
            }
            return cssText;
        }

        /// <summary>
        /// Returns the preset style for a known class name, or a newly built default style for any
        /// other name. A null name throws, because Dictionary lookups reject null keys.
        /// </summary>
        public static TableTemplateCellStyle GetStyleModel(this string classname)
        {
            if (!DefaultStyleModels.TryGetValue(classname, out var model))
            {
                return new TableTemplateCellStyle();
            }
            return model;
        }

        /// <summary>
        /// Resolves an expression to the display text of the first matching custom info entry. With
        /// a nonzero value, both the cell type and the value must match; with a zero value, only
        /// the type is compared. If no entry matches, either branch yields an empty string.
        /// </summary>
        public static string GetConstant(this string expression, List<CustomReportInfoViewModel> customInfo)
        {
            var type = expression.GetConstantType();
            string displayText;
            if (type.Value != 0)
            {
                displayText = customInfo.FirstOrDefault(a => a.CellInfoType == type.Type && a.Value == type.Value)?.DisplayText;
                if (displayText == null)
                {
                    return string.Empty;
                }
            }
            else
            {
                displayText = customInfo.FirstOrDefault(a => a.CellInfoType == type.Type)?.DisplayText;
                if (displayText == null)
                {
                    displayText = string.Empty;
                }
            }
            return displayText;
        }
        /// <summary>
        /// Classifies an expression by checking the predicates in order, and the first match wins.
        /// An information expression turns its quoted number straight into the cell type and leaves
        /// Value untouched, while the comparative kinds store the quoted number as Value. Anything
        /// else keeps TableCellCommonInfo, and a quoted part that is not an integer makes int.Parse
        /// throw.
        /// </summary>
        public static ICellInfo GetConstantType(this string expression)
        {
            var cellInfo = new CellInfo { Type = CellInfoType.TableCellCommonInfo };
            expression = expression.Trim();
            if (expression.IsInformation())
            {
                var value = expression.GetValue();
                var typeId = (int.Parse(value));
                cellInfo.Type = (CellInfoType)typeId;
            }
            else if (expression.IsComparativeName())
            {
                var value = expression.GetValue();
                cellInfo.Type = CellInfoType.TableComparativeName;
                cellInfo.Value = int.Parse(value);
            }
            else if (expression.IsComparativeDate())
            {
                var value = expression.GetValue();
                cellInfo.Type = CellInfoType.TableComparativeDate;
                cellInfo.Value = int.Parse(value);
            }
            else if (expression.IsComparativeYear())
            {
                var value = expression.GetValue();
                cellInfo.Type = CellInfoType.TableComparativeYear;
                cellInfo.Value = int.Parse(value);
            }

            return cellInfo;
        }

        /// <summary>
        /// Parses the quoted number; throws if the quotes are missing or the content is not an
        /// integer.
        /// </summary>
        public static int GetConsolidatedValue(this string expression)
        {
            var value = expression.GetValue();
            return int.Parse(value);
        }
        /// <summary>
        /// Returns the group title when the quoted id equals groupId, otherwise the company name
        /// for that id. An id that is absent from companies yields the default key/value pair, so
        /// the result is null.
        /// </summary>
        public static string GetConsolidatedText(this string expression, Dictionary<int, string> companies, int groupId)
        {
            var value = expression.GetConsolidatedValue();
            return value != groupId ? companies.FirstOrDefault(a => a.Key == value).Value : Titles.Group;
        }

        /// <summary>
        /// Collects matches of the tree-node pattern first and node-name matches after them, then
        /// parses the first digit run of each. The order follows these two passes rather than
        /// position in the expression, and duplicates are kept.
        /// </summary>
        public static List<int> GetNodesIdList(this string expression)
        {
            var matches = RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodePattern);
            matches.AddRange(RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodeNamePattern));
            return matches.Select(match => int.Parse(RegexHandler.FindMatch(match, "\\d+"))).ToList();
        }
        /// <summary>
        /// Uses the same matching as GetNodesIdList but keeps the digits as strings, so leading
        /// zeros survive.
        /// </summary>
        public static List<string> GetNodesCodeList(this string expression)
        {
            var matches = RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodePattern);
            matches.AddRange(RegexHandler.FindMatches(expression, ReportGeneratorPatterns.TreeNodeNamePattern));

            return matches.Select(match => RegexHandler.FindMatch(match, "\\d+")).ToList();
        }

        /// <summary>
        /// Runs case-insensitive substring tests in this order, so an expression containing both
        /// avg and max counts as an average. A sum expression that fits none of the four sum forms
        /// falls through to TableCellCommonInfo, as does text with none of the keywords.
        /// </summary>
        public static CellInfoType GetFunctionType(this string expression)
        {
            if (expression.Contains("avg", StringComparison.OrdinalIgnoreCase))
            {
                return CellInfoType.TableAverageFunction;
            }
            else if (expression.Contains("max", StringComparison.OrdinalIgnoreCase))
            {
                return CellInfoType.TableMaxFunction;
            }
            else if (expression.Contains("min", StringComparison.OrdinalIgnoreCase))
            {
                return CellInfoType.TableMinFunction;
            }
            else if (expression.Contains("sum", StringComparison.OrdinalIgnoreCase))
            {
                if (expression.IsColumnFunction())
                {
                    return CellInfoType.TableColumnSum;
                }
                else if (expression.IsCustomSumFunction())
                {
                    return CellInfoType.TableCustomSum;
                }
                else if (expression.IsTotalSumFunction())
                {
                    return CellInfoType.TableTotalFormula;
                }
                else if (expression.IsGroupSumFunction())
                {
                    return CellInfoType.TableGroupTotal;
                }
            }

            return CellInfoType.TableCellCommonInfo;
        }

        /// <summary>
        /// The link tag is the quoted text, returned unparsed.
        /// </summary>
        public static string GetLinkTag(this string expression)
        {
            return expression.GetValue();
        }

        /// <summary>
        /// Upper-cases each letters-plus-address match. An expression starting with [link returns
        /// an empty list even when it contains addresses.
        /// </summary>
        public static List<string> GetCellAddresses(this string expression)
        {
            var matches = RegexHandler.FindMatches(expression, GeneralPatterns.LettersPattern + ReportGeneratorPatterns.CellAddressPattern);
            var cellAddresses = new List<string>();
            if (!string.IsNullOrWhiteSpace(expression) && expression.StartsWith("[link"))
            {
                return cellAddresses;
            }
            foreach (var match in matches)
            {
                cellAddresses.Add(match.ToUpper());
            }
            return cellAddresses;
        }

        /// <summary>
        /// Rewrites cell.Text, which must parse as a decimal or decimal.Parse throws. Without
        /// ExtraParams the text is only rounded to a whole number with group separators. Otherwise
        /// the steps run in order: scale, round, apply the value display mode, decorate negatives,
        /// add the percent sign, and finally replace zero with a dash, which overrides all earlier
        /// text.
        /// </summary>
        public static void DecorateNumber<TS, TP, TI>(this ITableTemplateCell<TS, TP, TI> cell,AmountType amountType)
            where TS : ITableTemplateCellStyle, new()
            where TP : ITableTemplateCellParam, new()
            where TI : ICellInfo, new()
        {
            var text = cell.Text;
            var d = decimal.Parse(text);
            if (cell.ExtraParams == null)
            {
                cell.Text = d.ToString("N0");
                return;
            }
            var param = cell.ExtraParams;
            // Amounts shown by thousand are divided by 1,000,000, so 2,400,000 becomes 2.4,
            // printed as 2.4 with one decimal or 2 with none.
            d = param.DataType == CellDataTypes.Amount && amountType==AmountType.ByThousand ? d / 1000000 : d;
            //round number
            var dFormat = param.Decimals != 0 ? $"N{ param.Decimals}" : "N0";
            text = d.ToString(dFormat);
            switch (param.ValueDisplay)
            {
                // Flips the sign of d itself, so the negative decoration below acts on the flipped
                // number: 15 becomes -15 and then (15) when parentheses are on.
                case ValueDisplay.ReversalNegatives:
                    d = d * -1;
                    text = d.ToString(dFormat) ?? "";
                    break;
                case ValueDisplay.AddNegativeMark:
                    // Prefixes a minus only to positive values and leaves d's sign alone, so the
                    // block below still runs for every value in this mode. Parentheses or red text
                    // there drop the added minus again.
                    text = d <= 0 ? d.ToString(dFormat) ?? "" : "-" + d.ToString(dFormat);
                    break;
            }
            //decorate negative numbers
            if (d < 0 || param.ValueDisplay==ValueDisplay.AddNegativeMark)
            {
                if (param.MinusParenthese || param.MinusRedText)
                {
                    text = Math.Abs(d).ToString(dFormat)?? "";
                }
                if (param.MinusParenthese)
                {
                    text = "(" + text + ")";
                }
                if (param.MinusRedText)
                {
                    if (cell.Style != null)
                    {
                        cell.Style.TextColor = "rgb(255,0,0)";
                    }
                    else
                    {
                        cell.Style = new TS
                        {
                            TextColor = "rgb(255,0,0)"
                        };
                    }
                }
            }
            //decorate percent
            text = param.Percent ? "%" + text : text;
            //decorate zero
            if (param.ZeroDisplay == ZeroDisplay.ShowDash && d == 0)
            {
                text = "-";
            }
            cell.Text = text;
        }

        /// <summary>
        /// Parses the quoted column id; throws if it is absent or not an integer.
        /// </summary>
        public static int GetColumnId(this string expression)
        {
            var value = expression.GetValue();
            return int.Parse(value);
        }

        /// <summary>
        /// Returns the text between the first opening parenthesis and the first closing one after
        /// it, so col(Sales) gives Sales. Without a closing parenthesis, Remove gets -1 and throws.
        /// </summary>
        public static string GetColumnName(this string expression)
        {
            var columnName = expression.Substring(expression.IndexOf("(", StringComparison.Ordinal) + 1);
            return columnName.Remove(columnName.IndexOf(")", StringComparison.Ordinal));
        }

        /// <summary>
        /// Trims, then returns the text between the first and second single quotes, so f('12')
        /// gives 12. With fewer than two quotes, the second IndexOf returns -1 and Remove throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string GetValue(this string expression)
        {
            expression = expression.Trim();
            var result = expression.Substring(expression.IndexOf("'", StringComparison.Ordinal) + 1);
            return result.Remove(result.IndexOf("'", StringComparison.Ordinal));
        }

    }
}

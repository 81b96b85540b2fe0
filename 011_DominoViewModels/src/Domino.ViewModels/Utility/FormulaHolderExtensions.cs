/*
 * Maps node codes inside formula strings between their stored form and their display form, and
 * collects the codes a formula refers to. FormulaExtractor finds the tokens, and the company type
 * picks how a token is read: a DecisionApp token gives a part array whose first entry is the code,
 * and an EmployeeApp token gives the code alone. The Prepare methods walk a list of holders and,
 * through ExchangeCodesInFormula and ReplaceCodesInFormula, rewrite each non-empty Formula in
 * place and record the codes that had no matching node in InvalidCodes.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using Domino.ViewModels.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels.Utility
{
    public static class FormulaHolderExtensions
    {
        /// <summary>
        /// Returns the codes one formula uses, with duplicates removed, or an empty list when
        /// Formula is null or empty; for DecisionApp only the first part of each token is taken.
        /// </summary>
        public static List<string> ExtractFormulaCodes<T>(this T formulaHolder, CompanyType companyType) where T : class, IFormulaHolder
        {
            List<string> codes = new List<string>();

            if (string.IsNullOrEmpty(formulaHolder.Formula))
            {
                return codes;
            }

            codes.AddRange(companyType == CompanyType.DecisionApp
                ? FormulaExtractor.ExtractCodeDetails(formulaHolder.Formula).Select(a => a.Value[0])
                : FormulaExtractor.ExtractCodes(formulaHolder.Formula).Select(a => a.Value));

            return codes.Distinct().ToList();
        }

        /// <summary>
        /// Pools codes from every holder with a non-empty Formula before removing duplicates, so a
        /// code shared by two holders is returned once.
        /// </summary>
        public static List<string> ExtractFormulaCodes<T>(this List<T> formulaHolders, CompanyType companyType) where T : class, IFormulaHolder
        {
            List<string> codes = new List<string>();

            if (!formulaHolders.Any(a => !string.IsNullOrEmpty(a.Formula)))
            {
                return codes;
            }

            formulaHolders.Where(a => !string.IsNullOrEmpty(a.Formula)).ToList()
                .ForEach(node =>
                {
                    codes.AddRange(companyType == CompanyType.DecisionApp
                        ? FormulaExtractor.ExtractCodeDetails(node.Formula).Select(a => a.Value[0])
                        : FormulaExtractor.ExtractCodes(node.Formula).Select(a => a.Value));
                });

            return codes.Distinct().ToList();
        }

        /// <summary>
        /// Turns stored codes into display codes; the holders are changed in place and the same
        /// list is returned for chaining.
        /// </summary>
        public static List<T> PrepareNodeFormulasToDisplay<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IFormulaHolder
        {
            return PrepareNodeFormulas(nodes, nodesInFormulas, companyType, toDisplay: true);
        }

        /// <summary>
        /// Reverse direction: display codes are turned back into stored codes before saving.
        /// </summary>
        public static List<T> PrepareNodeFormulasToSave<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IFormulaHolder
        {
            return PrepareNodeFormulas(nodes, nodesInFormulas, companyType, toDisplay: false);
        }

        private static List<T> PrepareNodeFormulas<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType, bool toDisplay) where T : class, IFormulaHolder
        {

            if (!nodes.Any(a => !string.IsNullOrEmpty(a.Formula)))
            {
                return nodes;
            }

            // Holders without a formula are skipped, so their InvalidCodes keep whatever value
            // they already had.
            nodes.Where(a => !string.IsNullOrEmpty(a.Formula)).ToList()
                .ForEach(node =>
                    {
                        node.ExchangeCodesInFormula(nodesInFormulas, companyType, toDisplay);
                    }
                );

            return nodes;
        }

        private static void ExchangeCodesInFormula<T>(this T node, List<NodeViewModel> nodesInFormulas, CompanyType companyType, bool toDisplay) where T : class, IFormulaHolder
        {
            // Item1 is the rewritten formula and Item2 the unmatched codes; InvalidCodes is
            // overwritten even when that list is empty.
            var result = node.Formula.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
            node.Formula = result.Item1;
            node.InvalidCodes = result.Item2;
        }

        /// <summary>
        /// Looks up each extracted code in nodesInFormulas, matching on Code when toDisplay is true
        /// and on DisplayCode otherwise, and writes the opposite code back. An unknown code stays
        /// as it is in the text and is listed as invalid. Any other CompanyType returns the formula
        /// unchanged with an empty list.
        /// </summary>
        public static Tuple<string, List<string>> ReplaceCodesInFormula(this string formula, List<NodeViewModel> nodesInFormulas, CompanyType companyType, bool toDisplay)
        {
            List<string> invalidCodes = new List<string>();

            if (string.IsNullOrEmpty(formula))
            {
                return new Tuple<string, List<string>>(formula, invalidCodes);
            }

            switch (companyType)
            {
                case CompanyType.DecisionApp:
                    {
                        var codeDetails = FormulaExtractor.ExtractCodeDetails(formula);
                        foreach (KeyValuePair<string, string[]> item in codeDetails)
                        {
                            var parts = item.Value;
                            // FirstOrDefault takes the earliest node with that code, so a
                            // duplicate code in nodesInFormulas resolves to the first one.
                            var nodeFormula = nodesInFormulas.FirstOrDefault(a => toDisplay ? a.Code == parts[0] : a.DisplayCode == parts[0]);
                            if (nodeFormula == null)
                            {
                                invalidCodes.Add(parts[0]);
                                continue;
                            }

                            // Only the code part changes and the other parts are kept: toDisplay
                            // with parts ["A1","2"] and a node whose Code is "A1" and DisplayCode
                            // is "Sales" gives "[node:Sales-2]".
                            parts[0] = toDisplay ? nodeFormula.DisplayCode : nodeFormula.Code;
                            // string.Replace swaps every occurrence of the matched token, so a
                            // repeated token is rewritten in one pass.
                            formula = formula.Replace(item.Key, "[node:" + string.Join("-", parts) + "]");
                        }

                        break;
                    }
                case CompanyType.EmployeeApp:
                    {
                        var codes = FormulaExtractor.ExtractCodes(formula);
                        foreach (var item in codes)
                        {
                            var code = item.Value;
                            var nodeFormula = nodesInFormulas.FirstOrDefault(a => toDisplay ? a.Code == code : a.DisplayCode == code);
                            if (nodeFormula == null)
                            {
                                invalidCodes.Add(code);
                                continue;
                            }

                            var codeInNodeFormula = toDisplay ? nodeFormula.DisplayCode : nodeFormula.Code;
                            // When saving, code "Sales" that is the DisplayCode of a node with
                            // Code "A1" becomes "[node:A1]".
                            formula = formula.Replace(item.Key, "[node:" + (codeInNodeFormula) + "]");
                        }

                        break;
                    }
            }

            return new Tuple<string, List<string>>(formula, invalidCodes);
        }
    }
}

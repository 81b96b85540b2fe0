/*
 * Collects the codes referenced by formula holders and rewrites the holders' formulas in place,
 * either for display or for saving. A holder is either conditional, with true and false formulas
 * plus optional left and right phrases, or plain, with a single base formula. Both extraction and
 * rewriting walk exactly those parts, and they skip a plain holder whose base formula is null or
 * empty. The company type decides how codes are read: for Iran it takes the first element of each
 * ExtractCodeDetails value, otherwise each ExtractCodes value. Rewriting delegates to
 * ReplaceCodesInFormula and appends the codes it reports as invalid to the holder's InvalidCodes
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels.Utility
{
    public static class ConditionalFormulaHolderExtensions
    {
        #region Public Methods
        /// <summary>
        /// Returns the distinct codes of one holder, or an empty list when the holder is plain with
        /// no base formula. Example: a conditional holder whose true formula uses A and B and whose
        /// false formula uses B gives [A, B], because Distinct keeps the order in which codes were
        /// first seen.
        /// </summary>
        public static List<string> ExtractFormulaCodes<T>(this T formulaHolder, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            var result = new List<string>();
            if (!formulaHolder.IsConditional && string.IsNullOrEmpty(formulaHolder.BaseFormula)) return result;

            if (formulaHolder.IsConditional)
            {
                // The true and false formulas are read with no blank check, unlike the side
                // phrases below.
                result.AddRange(companyType == CompanyType.Iran 
                    ? formulaHolder.IfTrueFormula.ExtractCodeDetails().Select(a => a.Value[0]) 
                    : formulaHolder.IfTrueFormula.ExtractCodes().Select(a => a.Value));

                result.AddRange(companyType == CompanyType.Iran 
                    ? formulaHolder.IfFalseFormula.ExtractCodeDetails().Select(a => a.Value[0]) 
                    : formulaHolder.IfFalseFormula.ExtractCodes().Select(a => a.Value));

                if (!string.IsNullOrWhiteSpace(formulaHolder.LeftSidePhrase))
                    result.AddRange(companyType == CompanyType.Iran 
                        ? formulaHolder.LeftSidePhrase.ExtractCodeDetails().Select(a => a.Value[0]) 
                        : formulaHolder.LeftSidePhrase.ExtractCodes().Select(a => a.Value));

                if (!string.IsNullOrWhiteSpace(formulaHolder.RightSidePhrase))
                    result.AddRange(companyType == CompanyType.Iran 
                        ? formulaHolder.RightSidePhrase.ExtractCodeDetails().Select(a => a.Value[0]) 
                        : formulaHolder.RightSidePhrase.ExtractCodes().Select(a => a.Value));
            }
            else
            {
                result.AddRange(companyType == CompanyType.Iran 
                    ? formulaHolder.BaseFormula.ExtractCodeDetails().Select(a => a.Value[0]) 
                    : formulaHolder.BaseFormula.ExtractCodes().Select(a => a.Value));
            }

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Gathers the codes of every holder in list order and then removes duplicates across
        /// holders, so a code used by two holders appears once.
        /// </summary>
        public static List<string> ExtractFormulaCodes<T>(this List<T> formulaHolders, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            var codes = new List<string>();
            if (!formulaHolders.Any()) return codes;

            formulaHolders.ForEach(node => { codes.AddRange(node.ExtractFormulaCodes(companyType)); });

            return codes.Distinct().ToList();
        }


        /// <summary>
        /// Rewrites every holder in the list in place for display and returns the same list
        /// instance.
        /// </summary>
        public static List<T> PrepareNodeFormulasToDisplay<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            return PrepareNodeFormulas<T>(nodes, nodesInFormulas, companyType, true);
        }

        /// <summary>
        /// Same as the display variant, but passes false, which selects the save direction of
        /// ReplaceCodesInFormula.
        /// </summary>
        public static List<T> PrepareNodeFormulasToSave<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            return PrepareNodeFormulas<T>(nodes, nodesInFormulas, companyType, false);
        }


        /// <summary>
        /// Rewrites a single holder in place and returns it so calls can be chained.
        /// </summary>
        public static T PrepareNodeFormulaToDisplay<T>(this T node, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            ExchangeCodesInFormula(node, nodesInFormulas, companyType, true);
            return node;
        }

        public static T PrepareNodeFormulaToSave<T>(this T node, List<NodeViewModel> nodesInFormulas, CompanyType companyType) where T : class, IConditionalFormulaHolder
        {
            ExchangeCodesInFormula(node, nodesInFormulas, companyType, false);
            return node;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shared body of the list variants; the toDisplay flag is passed unchanged to each holder.
        /// </summary>
        private static List<T> PrepareNodeFormulas<T>(this List<T> nodes, List<NodeViewModel> nodesInFormulas, CompanyType companyType, bool toDisplay) where T : class, IConditionalFormulaHolder
        {
            if (!nodes.Any()) return nodes;
            nodes.ForEach(node => { ExchangeCodesInFormula(node, nodesInFormulas, companyType, toDisplay); });

            return nodes;
        }

        /// <summary>
        /// Each formula part is replaced by Item1 of the ReplaceCodesInFormula result, and the
        /// invalid codes in Item2 are appended to InvalidCodes. The list is never cleared here, so
        /// rewriting one holder twice keeps the codes from both runs.
        /// </summary>
        private static void ExchangeCodesInFormula<T>(this T node, List<NodeViewModel> nodesInFormulas, CompanyType companyType, bool toDisplay) where T : class, IConditionalFormulaHolder
        {
            if (!node.IsConditional && string.IsNullOrEmpty(node.BaseFormula)) return;

            if (node.IsConditional)
            {
                var ifTrueFormulaDetail = node.IfTrueFormula.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
                node.IfTrueFormula = ifTrueFormulaDetail.Item1;
                node.InvalidCodes.AddRange(ifTrueFormulaDetail.Item2);

                var ifFalseFormulaDetail = node.IfFalseFormula.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
                node.IfFalseFormula = ifFalseFormulaDetail.Item1;
                node.InvalidCodes.AddRange(ifFalseFormulaDetail.Item2);

                // Blank side phrases are left untouched and add no invalid codes.
                if (!string.IsNullOrWhiteSpace(node.LeftSidePhrase))
                {
                    var leftFormulaDetail = node.LeftSidePhrase.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
                    node.LeftSidePhrase = leftFormulaDetail.Item1;
                    node.InvalidCodes.AddRange(leftFormulaDetail.Item2);
                }

                if (!string.IsNullOrWhiteSpace(node.RightSidePhrase))
                {
                    var rightFormulaDetail = node.RightSidePhrase.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
                    node.RightSidePhrase = rightFormulaDetail.Item1;
                    node.InvalidCodes.AddRange(rightFormulaDetail.Item2);
                }
            }
            else
            {
                var baseFormulaDetail = node.BaseFormula.ReplaceCodesInFormula(nodesInFormulas, companyType, toDisplay);
                node.BaseFormula = baseFormulaDetail.Item1;
                node.InvalidCodes.AddRange(baseFormulaDetail.Item2);
            }
        }

        #endregion
    }
}

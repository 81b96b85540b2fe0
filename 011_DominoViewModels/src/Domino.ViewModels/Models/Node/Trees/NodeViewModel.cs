/*
 * Represents a tree node with its settings, value and child list, building on the node add model
 * and serving as a tree structure and a formula holder. Children nest recursively, so Descendants
 * and DescendentCodes walk the whole subtree by recursion, child by child. DisplayValue is
 * computed from Value and ValueType on each read. GetDecimalValue parses, scales and rounds the
 * text value for reports. Path, depth, the display fields and invalid codes are ignored by JSON,
 * so they keep their defaults unless code sets them.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    /// <summary>
    /// Tree May not have Id. It will be building
    /// </summary>
    [ResourceClass]
    [ValidatorAttribute(typeof(Validators.TreeViewModelValidator))]
    public class NodeViewModel : NodeAddModel, ITreeStructure<NodeViewModel>,IFormulaHolder
    {   
        #region Constructors

        /// <summary>
        /// Children starts empty because Descendants and DescendentCodes call Any on it, and a null
        /// Children assigned later would make them throw.
        /// </summary>
        public NodeViewModel()
        {
            Children = new List<NodeViewModel>();
            InvalidCodes = new List<string>();
        }

        #endregion
        #region Properties

        #region Node
        [JsonIgnore]
        public string ClientId { get; set; }

        public int Id { get; set; }
        public string Code { get; set; }
        public NodeType NodeType { get; set; }
        public System.DateTime TimeCreated { get; set; }
        public ValueType ValueType { get; set; }
        public AssignmentType AssignmentType { get; set; }
        public CashFlowCalculation CashFlowCalculation { get; set; }
        public int Priority { get; set; }
        public int? RootId { get; set; }
        public int? ParentId { get; set; }
        public NodeTemplate NodeTemplate { get; set; }
        public int? ConsolidateCompany { get; set; }
        public string Formula { get; set; }
        public string Value { get; set; }

        public List<NodeViewModel> Children { get; set; }

        /// <summary>
        /// گره پایانی (برگ) است
        /// </summary>
        [JsonIgnore]
        public bool IsLeaf => NodeType == NodeType.Leaf;

        /// <summary>
        /// گره تلفیقی (گره یک شرکت تلفیق شونده) است
        /// </summary>
        [JsonIgnore]
        public bool IsConsolidation => ConsolidateCompany.HasValue;

        #endregion

        #region  Root = Tree

        [JsonIgnore]
        public string Path { get; set; }
        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public string DisplayName { get; set; }
        [JsonIgnore]
        public string DisplayCode { get; set; }

        [JsonIgnore]
        public string DisplayValue => MakeDisplayValue();
        [JsonIgnore]
        public List<string> InvalidCodes { get; set; }

        public bool Forbidden { get; set; }
        /// <summary>
        /// Determine node can be used with formulas or not
        /// </summary>
        public bool Mappable { get; set; }
        /// <summary>
        /// Node's checkbox is disabled in mapping check lists
        /// </summary>
        public bool CheckListIsDisabled { get; set; }

        #endregion

        #endregion

        #region Others Methods

        /// <summary>
        /// Returns the ids of every node below this one, not its own. The direct children come
        /// first in order, then each child's descendants are appended in turn. Example: children
        /// A(2), which has child C(4), and B(3) give [2, 3, 4].
        /// </summary>
        public List<int> Descendants()
        {
            if (!Children.Any())
            {
                return new List<int>();
            }
            var descendents = Children.Select(a => a.Id).ToList();
            foreach (var child in Children)
            {
                descendents.AddRange(child.Descendants());
            }
            return descendents;
        }

        /// <summary>
        /// Each direct child gives its DisplayCode when that is not blank, and its Code otherwise.
        /// Children with display codes come first, those without come after, and then each child's
        /// subtree follows in child order. Example: children A (display X) and B (blank display,
        /// code B1) give [X, B1, ...].
        /// </summary>
        public List<string> DescendentCodes()
        {
            if (!Children.Any())
            {
                return new List<string>();
            }

            var descendentCodes = Children.Where(a => !string.IsNullOrWhiteSpace(a.DisplayCode)).Select(a => a.DisplayCode).ToList();
            descendentCodes.AddRange(Children.Where(a => string.IsNullOrWhiteSpace(a.DisplayCode)).Select(a => a.Code).ToList());
            foreach (var child in Children)
            {
                descendentCodes.AddRange(child.DescendentCodes());
            }
            return descendentCodes;
        }


        public decimal? DecimalValue { get; set; }

        /// <summary>
        /// The node's value in the report's amount type (rials or millions), rounded to the report's decimals.
        /// </summary>
        public decimal? GetDecimalValue(AmountType amountType, int decimalCount)
        {
            // An empty or unparsable Value gives null, not zero. Example: Value "2500000" with
            // Million and 1 decimal gives 2.5. With 0 decimals, Math.Round uses banker's rounding
            // and gives 2.
            if (string.IsNullOrEmpty(Value) || !decimal.TryParse(Value, out var value)) return null;
            return System.Math.Round(amountType == AmountType.Million ? value / 1000000 : value, decimalCount);
        }

        private string MakeDisplayValue()
        {
            // Empty values and formula text are returned as written. Any other value goes through
            // decimal.Parse, which throws on non-numeric text, whereas GetDecimalValue returns
            // null.
            if (string.IsNullOrEmpty(Value) || ValueType == ValueType.Formula) return Value;
            // A non-default value type is rounded to two places, and the default type goes through
            // DecimalToShowFormat with two places.
            if (ValueType != default(ValueType))
            {
                return decimal.Parse(Value).RoundDecimalToString(2);
            }
            return decimal.Parse(Value).DecimalToShowFormat(2, true);
        }

        #endregion
    }
}

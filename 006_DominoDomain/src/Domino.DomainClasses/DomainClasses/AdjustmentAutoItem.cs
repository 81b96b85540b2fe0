/*
 * SQL entity holding the automatic calculation settings of one adjustment item: a base formula, or
 * a condition comparing two phrases with formulas for the true and false outcomes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.DomainClasses.DomainClasses
{
    public class AdjustmentAutoItem : IAdjustmentAutoItemModel, ISqlEntity
    {
        /// <summary>
        /// The key is also the foreign key to AdjustmentItem, so each adjustment item has at most
        /// one auto item.
        /// </summary>
        [Key]
        [ForeignKey("AdjustmentItem")]
        public int AdjustmentItemId { get; set; }
        public bool IsConditional { get; set; }
        public ConditionalOperator ConditionalOperator { get; set; }
        public string LeftSidePhrase { get; set; }
        public string RightSidePhrase { get; set; }
        public string BaseFormula { get; set; }
        public string IfTrueFormula { get; set; }
        public string IfFalseFormula { get; set; }
        public virtual AdjustmentItem AdjustmentItem { get; set; }

        /// <summary>
        /// Overwrites all seven condition and formula fields from the model, including null values.
        /// The key and the navigation property stay unchanged, and a null model throws.
        /// </summary>
        public void UpdateConditions(IAdjustmentAutoItemModel model)
        {
            IsConditional = model.IsConditional;
            ConditionalOperator = model.ConditionalOperator;
            LeftSidePhrase = model.LeftSidePhrase;
            RightSidePhrase = model.RightSidePhrase;
            BaseFormula = model.BaseFormula;
            IfTrueFormula = model.IfTrueFormula;
            IfFalseFormula = model.IfFalseFormula;
        }
    }
}

/*
 * One comparison between a left phrase and a right phrase using a conditional operator.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ConditionSet
    {
        public DynamicConditionalOperator ConditionalOperator { get; set; }
        public string LeftSidePhrase { get; set; }
        public string RightSidePhrase { get; set; }

        /// <summary>
        /// Newtonsoft.Json ignores this property both ways, so it is never read from JSON and must
        /// be set in code.
        /// </summary>
        [JsonIgnore]
        public DocumentConditionalPhraseType RightSidePhraseType { get; set; }

        /// <summary>
        /// Joins the left phrase, the Name of the operator's resource field and the quoted right
        /// phrase. For example, left "Amount" and right "100" give Amount, the operator name, then
        /// '100'.
        /// </summary>
        public override string ToString() => $"{LeftSidePhrase}" +
            $" {ConditionalOperator.GetResourceField().Name}" +
            $" '{RightSidePhrase}'";
    }
}

/*
 * Conditions valued 0 to 9, each Description holding an operator symbol or a method-style word.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum FilterCondition
    {
        /// <summary>
        /// Equal is 0, so an unset condition defaults to equality. The numbering differs from
        /// DynamicConditionalOperator, where equality is 3, so values cannot be cast between the
        /// two enums.
        /// </summary>
        [Description("=")]
        Equal = 0,

        [Description("!=")]
        NotEqual = 1,

        [Description("<")]
        LessThan = 2,

        [Description("<=")]
        LessThanOrEqual = 3,

        [Description(">")]
        GreaterThan = 4,

        [Description(">=")]
        GreaterThanOrEqual = 5,

        [Description("StartsWith")]
        StartsWith = 6,

        [Description("EndsWidth")]
        EndsWith = 7,

        [Description("Contains")]
        Contains = 8,

        [Description("NotContains")]
        NotContains = 9
    }
}

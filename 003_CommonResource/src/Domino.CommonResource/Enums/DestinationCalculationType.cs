/*
 * Two labelled values, Create (1) and SetValue (2). The five unlabelled aliases below each
 * collapse onto one of them.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "destinationCalculationType")]
    public enum DestinationCalculationType
    {
        [ResourceEnumField(FaName = "ایجاد")]
        Create = 1,

        [ResourceEnumField(FaName = "مقداردهی")]
        SetValue = 2,
        ByCalculationTable = SetValue,
        ByCondition = SetValue,
        Document = Create,
        NotInfluentialOnCalculation = Create,
        Row = SetValue
    }
}

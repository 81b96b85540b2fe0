/*
 * Account roles for apportioning; DestinationAccount is zero, so it is also the value of any
 * uninitialized field of this type.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "apportionAccountTypes")]
    public enum ApportionAccountType
    {
        [ResourceEnumField(FaName = "معین مقصد")]
        DestinationAccount = 0,
        [ResourceEnumField(FaName = "معین مبدا")]
        SourceAccount = 1,
        [ResourceEnumField(FaName = "معین سطح اول")]
        FirstSegail = 2
    }
}

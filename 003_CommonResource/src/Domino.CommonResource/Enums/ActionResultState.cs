/*
 * Two outcome values with Persian FaName labels; Error, Fail and Failure alias Failed, Success
 * aliases Successful, and no member is zero.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "actionResultStates")]
    public enum ActionResultState
    {
        [ResourceEnumField(FaName = "موفق")]
        Successful = 1,
        [ResourceEnumField(FaName = "ناموفق")]
        Failed = 2,
        Error = Failed,
        Fail = Failed,
        Failure = Failed,
        Success = Successful
    }
}

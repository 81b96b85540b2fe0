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
        [ResourceEnumField(FaName = "ناموفق")]
        Error = Failed,
        [ResourceEnumField(FaName = "ناموفق")]
        Fail = Failed,
        [ResourceEnumField(FaName = "ناموفق")]
        Failure = Failed,
        [ResourceEnumField(FaName = "موفق")]
        Success = Successful
    }
}

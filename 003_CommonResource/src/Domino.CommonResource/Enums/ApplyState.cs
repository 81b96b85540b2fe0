/*
 * Execution state of an apply step; None (0) is also named NotApplied, and HasError equals Failed
 * (2).
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "applyState")]
    public enum ApplyState
    {
        [ResourceEnumField(FaName = "اجرا نشده")]
        None = 0,
        [ResourceEnumField(FaName = "اجرای موفق")]
        Successful = 1,
        [ResourceEnumField(FaName = "اجرای ناموفق")]
        Failed = 2,
        HasError = Failed,
        NotApplied = None
    }
}

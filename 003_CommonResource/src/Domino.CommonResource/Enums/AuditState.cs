/*
 * Audit state with None (0) as the default and Done (1); there are no aliases.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "auditStates")]
    public enum AuditState
    {
        [ResourceEnumField(FaName = "حسابرسی نشده")]
        None = 0,
        [ResourceEnumField(FaName = "حسابرسی شده")]
        Done = 1,
    }
}

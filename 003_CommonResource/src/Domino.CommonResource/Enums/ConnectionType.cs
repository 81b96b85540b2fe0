/*
 * Connection kinds with Persian FaName labels: a SQL Server connection (1) or a module (2).
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "connectionType")]
    public enum ConnectionType
    {
        [ResourceEnumField(FaName = "اتصال به sql Server")]
        SqlConnection = 1,
        [ResourceEnumField(FaName = "ماژول")]
        Module = 2
    }
}

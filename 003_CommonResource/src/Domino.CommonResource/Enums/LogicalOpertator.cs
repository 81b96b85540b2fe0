/*
 * And (0, the default) or Or (1), stored as a byte, with lowercase Descriptions.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum LogicalOpertaor : byte
    {
        [Description("and")]
        And = 0,
        [Description("or")]
        Or = 1
    }
}

/*
 * Error (1) or Warning (2); 0 has no name.
 */
namespace Domino.CommonResource.Enums
{
    public enum MessageType
    {
        Error = 1,

        Warning = 2
    }
}

/*
 * Administrative message kinds stored in a byte, with None as zero.
 */
namespace Domino.CommonResource.Enums
{
    public enum AdministrativeMessage : byte
    {
        None = 0,
        LogUnhandledException = 1,
        LogOutOfSpace = 2
    }
}

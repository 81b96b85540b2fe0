/*
 * English is 0, so an unset Language reads as English; Persian is 1.
 */
namespace Domino.CommonResource.Enums
{
    public enum Language
    {
        English = 0,

        Persian = 1
    }
}

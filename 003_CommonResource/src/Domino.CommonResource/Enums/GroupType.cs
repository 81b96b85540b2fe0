/*
 * Three match kinds valued 0 to 2; CompleteMatch is the default.
 */
namespace Domino.CommonResource.Enums
{
    public enum GroupType
    {
        CompleteMatch,
        StartMatch,
        Year
    }
}

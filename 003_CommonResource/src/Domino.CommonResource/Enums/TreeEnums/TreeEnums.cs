/*
 * Declares one list kind, LeavesUnderNode, numbered 1.
 */
namespace Domino.CommonResource.Enums.TreeEnums
{
    public enum NodeIdListType
    {
        LeavesUnderNode = 1
    }
}

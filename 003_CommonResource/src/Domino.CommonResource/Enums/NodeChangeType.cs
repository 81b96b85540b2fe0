/*
 * Unchanged (0, the default), Added 1, Modified 2 and Deleted 3.
 */
namespace Domino.CommonResource.Enums
{
    public enum NodeChangeType
    {
        Unchanged=0,
        Added,
        Modified,
        Deleted
    }
}

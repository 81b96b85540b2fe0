/*
 * Tree 1, Company 2, Period 3 and Node 4; the explicit 4 matches position.
 */
namespace Domino.CommonResource.Enums
{
    public enum HierarchyEntity
    {
        Tree = 1,
        Company,
        Period,
        Node = 4
    }
}

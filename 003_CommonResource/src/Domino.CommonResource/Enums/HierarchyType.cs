/*
 * Four lookups, 1 to 4: ancestors or descendants, each as an id list or as detail. Descendent and
 * SelfAndDescendants both equal DescendentsDetail (4).
 */
namespace Domino.CommonResource.Enums
{
    public enum HierarchyType
    {
        AncestorsIdList = 1,
        DescendentsIdList,
        AncestorsDetail,
        DescendentsDetail,
        Descendent = DescendentsDetail,
        DescendentId = DescendentsIdList,
        NodeChildren = DescendentsIdList,
        NodeParent = AncestorsDetail,
        SelfAndDescendants = DescendentsDetail
    }
}

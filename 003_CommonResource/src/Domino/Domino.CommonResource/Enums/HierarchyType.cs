namespace Domino.CommonResource.Enums
{
    public enum HierarchyType
    {
        AncestorsIdList = 1,
        DescendentsIdList,
        AncestorsDetail,
        DescendentsDetail,
        Descendent = 5,
        DescendentId = 6,
        NodeChildren = 7,
        NodeParent = 8,
        SelfAndDescendants = 9
    }
}

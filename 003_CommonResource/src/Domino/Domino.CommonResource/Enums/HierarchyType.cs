namespace Domino.CommonResource.Enums
{
    public enum HierarchyType
    {
        AncestorsIdList = 1,
        DescendentsIdList,
        AncestorsDetail,
        DescendentsDetail
    }
}

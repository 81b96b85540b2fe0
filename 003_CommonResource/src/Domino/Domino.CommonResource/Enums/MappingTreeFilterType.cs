namespace Domino.CommonResource.Enums
{
    public enum MappingTreeFilterType
    {
        TreeCode = 0,
        FileCode = 1,
        TreeTitle = 2,
        FileTitle = 3,
        SourceTreeCode= 4,
        SourceTreeTitle = 5,
        Business = 6,
        ByMappingCode = 7,
        Code = 8,
        CodeExactly = 9,
        MappingCode = 10,
        MappingName = 11,
        Name = 12,
        NameExactly = 13,
        Searching = 14
    }
}

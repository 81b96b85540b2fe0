/*
 * Six filter fields valued 0 to 5: code or title of the tree, the file or the source tree.
 */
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
        /// <summary>
        /// Nine aliases fold onto those six values; for example, CodeExactly and Business both
        /// equal SourceTreeCode (4).
        /// </summary>
        Business = SourceTreeCode,
        ByMappingCode = FileCode,
        Code = TreeCode,
        CodeExactly = SourceTreeCode,
        MappingCode = FileCode,
        MappingName = FileTitle,
        Name = TreeTitle,
        NameExactly = SourceTreeTitle,
        Searching = TreeTitle
    }
}

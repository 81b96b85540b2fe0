/*
 * None (0) has no label; Complete is 1 and Selective is 2.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "magazinePageSelectionType")]
    public enum MagazinePageSelectionType
    {
        None = 0,

        [ResourceEnumField(FaName = "همه صفحات")]
        Complete = 1,

        [ResourceEnumField(FaName = "صفحات انتخابی")]
        Selective = 2,
        /// <summary>
        /// AllPages and PrintAll carry the same label as Complete, so field-level reflection sees
        /// that label three times for value 1.
        /// </summary>
        [ResourceEnumField(FaName = "همه صفحات")]
        AllPages = Complete,
        [ResourceEnumField(FaName = "همه صفحات")]
        PrintAll = Complete
    }
}

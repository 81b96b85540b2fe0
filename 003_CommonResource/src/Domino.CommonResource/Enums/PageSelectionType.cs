/*
 * Selective is 1 here but 2 in MagazinePageSelectionType.
 */
namespace Domino.CommonResource.Enums
{
    public enum PageSelectionType
    {
        Selective = 1,
        Current = 2,
    }
}

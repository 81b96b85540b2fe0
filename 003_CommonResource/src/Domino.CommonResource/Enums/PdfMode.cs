/*
 * Single (1) or Merge (2); each of the seven aliases equals one of the two.
 */
namespace Domino.CommonResource.Enums
{
    public enum PdfMode
    {
        Single = 1,
        Merge,
        Address = Merge,
        Content = Single,
        InternalUse = Single,
        Magazine = Merge,
        NewProcess = Single,
        Orginize = Merge,
        Text = Single
    }
}

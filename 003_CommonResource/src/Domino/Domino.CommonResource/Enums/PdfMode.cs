namespace Domino.CommonResource.Enums
{
    public enum PdfMode
    {
        Single = 1,
        Merge
    }
}

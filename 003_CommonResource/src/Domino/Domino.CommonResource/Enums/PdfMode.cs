namespace Domino.CommonResource.Enums
{
    public enum PdfMode
    {
        Single = 1,
        Merge,
        Address = 3,
        Content = 4,
        InternalUse = 5,
        Magazine = 6,
        NewProcess = 7,
        Orginize = 8,
        Text = 9
    }
}

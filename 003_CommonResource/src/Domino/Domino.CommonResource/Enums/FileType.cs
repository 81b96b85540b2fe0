namespace Domino.CommonResource.Enums
{
    public enum FileType
    {
        Unknown = -1,
        Csv,
        Excel,
        Jpg,
        Jpeg,
        Png,
        WebP,
        Pdf,
        Html,
        Xls,
        Xlsx,
        Dbuf,
        Zip,
        Docx
    }
}

namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام و پسوند فایل گزارش های اکسل درختواره
    /// </summary>
    public static class TreeReportConstants
    {
        public const string ConsolidateNodesReport = "گزارش استفاده از گره های تلفیقی";
        public const string ExcelExtension = ".xlsx";
    }
}

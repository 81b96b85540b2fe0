/*
 * App-relative virtual paths, where "~" stands for the web application's root and must be
 * resolved, for example with Server.MapPath from System.Web, before use on disk.
 */
using System.Web;

namespace Domino.CommonResource.Constants
{
    public static class DownloadPaths
    {
        public const string GeneralFilePath = "~/Files/";
        public const string ExcelFilesPath = "~/Files/Excel/";
        public const string PdfFilesPath = "~/Files/Pdf/";
        public const string HtmlFilesPath = "~/Files/Html/";
        public const string GeneralTempFilePath = "~/Files/Temp/";
        public const string StorageFolder = "~/App_Data/";
        public const string SaveFilesPath = "~/Files/Pdf/SavedFiles/";
        public const string ImageFilesPath = "~/Files/Image/";
        public const string TempFilesPath = "~/App_Data/Temp/";
        public const string BackupDataPath = "~/Files/Backup/";
        public const string ChangeLogPath = "~/Files/ChangeLog/";
        public const string HelpPath = "~/Files/Help/";
        public const string ModuleConnectionResult = "~/Files/ModuleResult/";
        /// <summary>
        /// This and ModuleDynamicTableOutput have no trailing slash, so a file name added by plain
        /// concatenation merges with the last segment: "~/Files/SqlQueryResult/Balancesheet" +
        /// "a.pdf" gives ".../Balancesheeta.pdf".
        /// </summary>
        public const string SqlBalanceSheetOutput = "~/Files/SqlQueryResult/Balancesheet";
        public const string ModuleDynamicTableOutput = "~/Files/ModuleResult/DynamicTable";
    }
}

namespace Domino.CommonResource.Constants
{
    // Fixed titles, names and values the layers share
    public static class Titles
    {
        #region Trees

        // TreeTypeModel: the kinds of tree an indicator may use, by name and by id
        public const string MainTree = "MainTree";
        /// <summary>
        /// Each name pairs with the id below it, e.g. FormulaTree with 2. Keep the pairs in step.
        /// </summary>
        public const string FormulaTree = "FormulaTree";
        public const string SubTree = "SubTree";
        public const int MainTreeId = 1;
        public const int FormulaTreeId = 2;
        public const int SubTreeId = 3;
        public const string NewTrees = "درختواره های جدید";

        #endregion

        #region Period

        // Period title = one of these + the end date of the period
        public const string FinancialYear = "سال مالی منتهی به ";
        /// <summary>
        /// These end with a space so the end date can be appended directly.
        /// </summary>
        public const string FinancialMonth = "ماهه منتهی به ";
        public const string FinancialPeriod = "دوره مالی منتهی به ";

        #endregion

        #region Companies and balance sheets

        public const string Group = "گروه";
        public const string MainCompany = "شرکت اصلی";
        public const string GeneralBalanceSheet = "تراز عمومی";
        // the option of an adjustment that is not bound to one balance sheet file
        public const int GeneralBalanceSheetId = 0;

        #endregion

        #region Dynamic tables and templates

        public const string UnCategorized = "دسته بندی نشده";
        /// <summary>
        /// These start with a space so they can be appended straight to an existing title.
        /// </summary>
        public const string CopyPostfix = " - کپی";
        public const string ImportedTemplateSuffix = " - وارد شده";
        public const string Default = "Default";
        // key of the connection name in the messages of ErrorCodes (${ConnectionName})
        public const string ConnectionName = "ConnectionName";

        // height (mm) of the content of a magazine page
        public const decimal PortraitPageContentSize = 247m;
        /// <summary>
        /// Both heights leave 50 mm of the A4 page: 297 − 247 in portrait, 210 − 160 in landscape.
        /// </summary>
        public const decimal LandscapePageContentSize = 160m;

        #endregion

        #region Files and paths

        // namespace of the services that AppConfig registers by scanning the service layer assembly
        public const string ServicesPath = "Domino.ServiceLayer";
        public const string ExecutableFileExtension = ".exe";
        public const string JsonFileExtension = ".json";
        public const string MessageFileName = "message.txt";
        public const string Tilde = "~/";
        /// <summary>
        /// This is readonly, not const, because the separator is read at run time: "\" on Windows,
        /// "/" elsewhere.
        /// </summary>
        public static readonly string Slash = System.IO.Path.DirectorySeparatorChar.ToString();
        public const string UploadsFolderAddress = "~/Files/Uploads/";
        public const string ChangeLogFileName = "changelog.json";
        /// <summary>
        /// A const copies DownloadPaths.HelpPath at compile time. Assemblies that use it must be
        /// rebuilt when that path changes.
        /// </summary>
        public const string DominoClientSideDirectory = DownloadPaths.HelpPath;
        public const string HelpFileName = "domino-help.json";
        public const string UserGuideLocal = "http://127.0.0.1/help/";

        #endregion
    }
}

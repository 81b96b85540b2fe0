namespace Domino.CommonResource.Constants
{
    // Shared keys, tags and separators (callers write Constants.X, with `using Domino.CommonResource.Constants;`
    // or `using Constants = Domino.CommonResource.Constants.Constants;`)
    public static class Constants
    {
        #region Keys of ErrorMessage.KeyValues (the ${key} placeholders of ErrorCodes)

        public const string CellAddress = "CellAddress";
        public const string TableRegion = "TableRegion";
        public const string CurrentTableRegion = "CurrentTableRegion";
        public const string LockPropertyName = "LockPropertyName";
        public const string Node = "Node";
        public const string ReportCells = "ReportCells";

        public static class JavascriptValidationRule
        {
            public const string Address = "Address";
        }

        #endregion

        #region Report templates

        // parts of the tag of a report cell
        public const string Nodes = "node";
        public const string Period = "period";
        // a link tag is written between these (TableTemplateExtractorExtensions.GetLinkTag reads the text between quotes)
        public const string WrapTag = "'";
        // the title of the n-th copy of a template: "{title} - کپی {n}"
        public const string CopyTemplateSuffixWithNum = @"( - کپی \d+)?$";
        /// <summary>
        /// {0} is the base title and {1} the copy number, e.g. "T" and 2 give "T - کپی 2".
        /// </summary>
        public const string CopyTemplateSuffixWithNumTemplate = "{0} - کپی {1}";

        // the node references in the formula of a report cell ([node:'code']); a node cell (IsTreeNode) holds them as well
        public static class ReportKeys
        {
            public const string TreeNodePrefix = "[node:'";
            /// <summary>
            /// A selected field uses the same prefix as a tree node, so the two can't be told apart
            /// by their text.
            /// </summary>
            public const string SelectedFieldPrefix = TreeNodePrefix;
            public const string CloseSignedTag = "']";
            /// <summary>
            /// {0} is the node code, e.g. "1101" gives "[node:'1101']", which ends with
            /// CloseSignedTag.
            /// </summary>
            public const string NewTreeCellFormat = "[node:'{0}']";
            public const string NewSelectedCellFormat = NewTreeCellFormat;
        }

        #endregion

        #region General

        // id that stands for "no entity" (no node, no company)
        public const int ZeroEntityId = 0;
        public const string PathSplitter = "/";
        /// <summary>
        /// Separator used when an array is written as a single string.
        /// </summary>
        public const char ArrayDelimiter = ',';
        // source and kind of the log entries (Logger.WriteEntry)
        public const string DominoService = "DominoService";
        public const string Exception = "Exception";

        #endregion
    }
}

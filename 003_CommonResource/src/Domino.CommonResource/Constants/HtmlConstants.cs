namespace Domino.CommonResource.Constants
{
    // Size of an A4 page, put in place of the height/width of the <body> of magazine pages (GeneralPatterns.Body*Pattern)
    public static class HtmlConstants
    {
        /// <summary>
        /// The values keep their "mm" unit because they replace CSS sizes as text.
        /// </summary>
        public const string A4Height = "297mm";
        public const string A4Width = "210mm";
    }
}

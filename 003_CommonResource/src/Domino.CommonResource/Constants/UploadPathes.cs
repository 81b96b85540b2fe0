/*
 * Root-relative image folders starting at the site root "/" rather than the app-relative "~/" of
 * DownloadPaths; each ends in "/" and lies under GeneralPath, so a file name can be appended
 * directly.
 */
namespace Domino.CommonResource.Constants
{
    public static class UploadPathes
    {
        public const string BugPath = "/Images/Bugs/";
        public const string MagazinePath = "/Images/Magazines/";
        public const string PagePath = "/Images/Pages/";
        public const string UserHelpPath = "/Images/UserHelp/";
        public const string DeveloperHelpPath = "/Images/DeveloperHelp/";
        public const string CompanyLogoPath = "/Images/Logo/";
        public const string GeneralPath = "/Images/";
    }
}

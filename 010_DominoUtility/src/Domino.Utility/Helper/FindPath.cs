/*
 * Maps an upload location to the matching image folder constant from UploadPathes, one case per
 * known location.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;

namespace Domino.Utility.Helper
{
    public static class FindPath
    {
        /// <summary>
        /// پوشه بارگذاری تصویر هر بخش
        /// </summary>
        public static string FindImageUploadPath(UplaodLocation location)
        {
            switch (location)
            {
                case UplaodLocation.Bug:
                    return UploadPathes.BugPath;
                case UplaodLocation.Magazine:
                    return UploadPathes.MagazinePath;
                case UplaodLocation.DeveloperHelp:
                    return UploadPathes.DeveloperHelpPath;
                case UplaodLocation.UserHelp:
                    return UploadPathes.UserHelpPath;
                case UplaodLocation.Page:
                    return UploadPathes.PagePath;
                case UplaodLocation.CompanyLogo:
                    return UploadPathes.CompanyLogoPath;
                // Any location without its own case, including a value outside the enum, falls
                // back to GeneralPath.
                default:
                    return UploadPathes.GeneralPath;
            }
        }
    }
}

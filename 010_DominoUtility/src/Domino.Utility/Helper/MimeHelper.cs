using System.Web;

namespace Domino.Utility.Helper
{
    public static class MimeHelper
    {
        /// <summary>
        /// نوع محتوای یک پسوند فایل، مانند .jpg
        /// </summary>
        public static string GetMimeMapping(string extension)
        {
            extension = (extension ?? string.Empty).Trim();
            return MimeMapping.GetMimeMapping("file" + (extension.StartsWith(".") ? extension : "." + extension));
        }
    }
}

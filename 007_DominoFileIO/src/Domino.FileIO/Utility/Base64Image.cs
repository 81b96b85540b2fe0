/*
 * Turns image files into data URIs of the form data:<mime>;base64,<payload>, either from an
 * app-relative local file typed by its extension, or from a downloaded URL, which is always
 * labelled with the MIME mapping of .jpg whatever its bytes are.
 */
using Domino.Utility.Helper;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Hosting;

namespace Domino.FileIO.Utility
{
    public static class Base64Image
    {
        public static string Parse(string link)
        {
            FileInfo file = new FileInfo(HostingEnvironment.MapPath(link));
            if (file.Exists)
            {
                byte[] contentBytes = File.ReadAllBytes(file.FullName);
                string type = MimeHelper.GetMimeMapping(file.Extension);
                return "data:" + type+";base64," + Convert.ToBase64String(contentBytes);
            }

            // A missing local file gives an empty string rather than an exception.
            return string.Empty;
        }

        public static string ParseExternalPath(string link)
        {
            WebClient webClient = new WebClient();
            byte[] imageBytes = webClient.DownloadData(link);

            if (imageBytes != null && imageBytes.Any())
            {
                string type = MimeHelper.GetMimeMapping(".jpg");
                return "data:" + type + ";base64," + Convert.ToBase64String(imageBytes);

            }

            return string.Empty;
        }

    }
}

/*
 * Gives the client services their process launch settings from a JSON file and escapes the
 * arguments they pass to external programs. It also deserializes an authentication model from a
 * JSON file.
 */
using Domino.ViewModels;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace Domino.ConnectedService
{
    internal class ConsoleRunningConfig
    {

        /// <summary>
        /// Newtonsoft.Json calls this constructor before applying the file's values. Any redirect
        /// flag absent from the file therefore stays true, while UseShellExecute and CreateNoWindow
        /// default to false.
        /// </summary>
        public ConsoleRunningConfig()
        {
            this.RedirectStandardError = true;
            this.RedirectStandardInput = true;
            this.RedirectStandardOutput = true;
        }

        public bool UseShellExecute { get; set; }
        public bool CreateNoWindow { get; set; }
        public bool RedirectStandardOutput { get; set; }
        public bool RedirectStandardError { get; set; }
        public bool RedirectStandardInput { get; set; }
    }


    public static class SSOHelper
    {

        /// <summary>
        /// Runs synchronously despite its name, blocking on the read.
        /// </summary>
        internal static SSOAuthenticateModel ReadJsonConfigFileAsync(string filepath)
        {
            using (StreamReader r = new StreamReader(filepath))
                return JsonConvert.DeserializeObject<SSOAuthenticateModel>(r.ReadToEndAsync().Result);
        }


        /// <summary>
        /// Reads ~/ConsoleRunConfigs.json on every call with no caching, so edits apply to the next
        /// process launch, and a missing file throws.
        /// </summary>
        internal static ConsoleRunningConfig ReadConsoleRunningConfig()
        {
            return JsonConvert.DeserializeObject<ConsoleRunningConfig>(
            File.ReadAllText(HostingEnvironment.MapPath($"~/ConsoleRunConfigs.json")));
        }


        /// <summary>
        /// Escapes a value for Windows command-line parsing, and null becomes empty text.
        /// Backslashes before a quote are doubled and the quote is escaped, so a\" becomes a\\\".
        /// Trailing backslashes are doubled, so C:\dir\ becomes C:\dir\\ and cannot escape the
        /// caller's closing quote.
        /// </summary>
        internal static string EscapeArgument(object value)
        {
            var text = Convert.ToString(value) ?? string.Empty;
            text = Regex.Replace(text, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(text, @"(\\+)$", "$1$1");
        }


    }
}

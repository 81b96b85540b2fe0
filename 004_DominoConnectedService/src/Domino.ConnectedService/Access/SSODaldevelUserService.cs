/*
 * Obtains SSO login and logout URLs, user names and user profiles by running an external console
 * program under the web application's root and parsing what it writes to standard output as JSON.
 * Every method first loads launch settings through SSOHelper.ReadConsoleRunningConfig. It then
 * passes three quoted arguments: a return URL or empty text, a mode number, and a ticket or empty
 * text. The modes used here are 0 for the login URL, 1 for ticket lookups and 2 for the logout
 * URL. Each call reads the program's output to the end and waits for it to exit, so it blocks
 * until the program finishes.
 */
using Domino.ViewModels;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Web.Hosting;
using static System.Net.Mime.MediaTypeNames;

namespace Domino.ConnectedService.Access
{
    public class SSODaldevelUserService : Contract.ISSOClientService
    {

        /// <summary>
        /// App-relative path, turned into a physical path under the site root by
        /// HostingEnvironment.MapPath on each call.
        /// </summary>
        public const string ssoCreatorPath = "~/Files/ConnectedService/Daldevel/DaldevelConnectedService.exe";

        /// <summary>
        /// Runs mode 0 and returns the parsed URL. Failures after the start info is built yield
        /// null instead of an exception, but errors from reading the config file or mapping the
        /// path still propagate.
        /// </summary>
        public string GetLoginUrl(string returnUrl)
        {
            var configs=SSOHelper.ReadConsoleRunningConfig();
            using (Process startProcess = new Process())
            {

                startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                // Produces "<url>" "0" "0". The return URL is escaped so that embedded quotes or
                // trailing backslashes cannot break the quoting.
                startProcess.StartInfo.Arguments = $"\"{SSOHelper.EscapeArgument(returnUrl)}\" \"0\" \"0\"";
                // The config must leave UseShellExecute false and keep both output redirects true,
                // because the streams are read below and UTF-8 encodings are set on them;
                // otherwise Start or the stream access throws.
                startProcess.StartInfo.UseShellExecute = configs.UseShellExecute;
                startProcess.StartInfo.RedirectStandardOutput = configs.RedirectStandardOutput;
                startProcess.StartInfo.RedirectStandardError = configs.RedirectStandardError;
                startProcess.StartInfo.RedirectStandardInput = configs.RedirectStandardInput;
                startProcess.StartInfo.CreateNoWindow = configs.CreateNoWindow;
                startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                try
                {
                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    // The program is expected to print a JSON string literal: the printed text
                    // "abc", quotes included, becomes abc, while unquoted text fails to parse and
                    // lands in the catch.
                    var loginUrl = JsonConvert.DeserializeObject<string>(result);

                    return loginUrl;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs mode 1 with the ticket and returns the parsed user name. Unlike GetLoginUrl, every
        /// failure reaches the caller.
        /// </summary>
        public string GetUserNameByTicket(object ticket)
        {
            var configs = SSOHelper.ReadConsoleRunningConfig();
            try
            {
                using (Process startProcess = new Process())
                {

                    startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                    // The interpolations {0} and {1} are integer literals, so the arguments come
                    // out as "0" "1" "<ticket>".
                    startProcess.StartInfo.Arguments = $"\"{0}\" \"{1}\" \"{SSOHelper.EscapeArgument(ticket)}\"";
                    startProcess.StartInfo.UseShellExecute = configs.UseShellExecute;
                    startProcess.StartInfo.RedirectStandardOutput = configs.RedirectStandardOutput;
                    startProcess.StartInfo.RedirectStandardError = configs.RedirectStandardError;
                    startProcess.StartInfo.RedirectStandardInput = configs.RedirectStandardInput;
                    startProcess.StartInfo.CreateNoWindow = configs.CreateNoWindow;
                    startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                    startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    // Returning inside the using still disposes the process after the JSON has
                    // been parsed.
                    return JsonConvert.DeserializeObject<string>(result);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs mode 2 with an empty third argument and returns the logout URL; exceptions reach
        /// the caller.
        /// </summary>
        public string GetLogoutUrl(string returnUrl)
        {
            var configs = SSOHelper.ReadConsoleRunningConfig();
            try
            {
                Process cmdProcess = new Process();
                cmdProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                // Produces "<url>" "2" "".
                cmdProcess.StartInfo.Arguments = $"\"{SSOHelper.EscapeArgument(returnUrl)}\" \"{2}\" \"{string.Empty}\"";
                cmdProcess.StartInfo.UseShellExecute = configs.UseShellExecute;
                cmdProcess.StartInfo.RedirectStandardOutput = configs.RedirectStandardOutput;
                cmdProcess.StartInfo.RedirectStandardError = configs.RedirectStandardError;
                cmdProcess.StartInfo.RedirectStandardInput = configs.RedirectStandardInput;
                cmdProcess.StartInfo.CreateNoWindow = configs.CreateNoWindow;
                cmdProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                cmdProcess.Start();
                var resultstr = cmdProcess.StandardOutput.ReadToEnd();

                // تنظیم کدگذاری خروجی کنسول
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                // The output has already been read to its end, so parsing before WaitForExit sees
                // the complete text.
                var result = JsonConvert.DeserializeObject<string>(resultstr);
                cmdProcess.WaitForExit();
                // Task.FromResult is already completed, so .Result hands back the string at once
                // without blocking.
                return Task.FromResult(result).Result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs mode 1 with an empty first argument and parses the output as a whole
        /// SSOUserViewModel. All the work happens synchronously before the first await.
        /// </summary>
        public async Task<SSOUserViewModel> GetUserInfoByTicket(object ticket)
        {
            var configs = SSOHelper.ReadConsoleRunningConfig();
            try
            {
                Process cmdProcess = new Process();
                cmdProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                cmdProcess.StartInfo.Arguments = $"\"{string.Empty}\" \"{1}\" \"{SSOHelper.EscapeArgument(ticket)}\"";
                cmdProcess.StartInfo.UseShellExecute = configs.UseShellExecute;
                cmdProcess.StartInfo.RedirectStandardOutput = configs.RedirectStandardOutput;
                cmdProcess.StartInfo.RedirectStandardError = configs.RedirectStandardError;
                cmdProcess.StartInfo.RedirectStandardInput = configs.RedirectStandardInput;
                cmdProcess.StartInfo.CreateNoWindow = configs.CreateNoWindow;
                cmdProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                cmdProcess.Start();
                var resultstr = cmdProcess.StandardOutput.ReadToEnd();

                // تنظیم کدگذاری خروجی کنسول
                Console.OutputEncoding = System.Text.Encoding.UTF8;
                var result = JsonConvert.DeserializeObject<SSOUserViewModel>(resultstr);
                cmdProcess.WaitForExit();
                // Awaiting an already completed task continues synchronously, so the caller
                // receives a finished task.
                return await Task.FromResult(result);
            }
            catch (Exception)
            {

                throw;
            }
        }

    }
}

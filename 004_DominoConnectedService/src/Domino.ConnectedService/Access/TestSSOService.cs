/*
 * Implements the same client contract as SSODaldevelUserService by running a different console
 * program under the site root. Its launch settings are fixed in code rather than read from the
 * JSON config, and its argument lists are shorter. Login sends the URL and mode 0, logout sends
 * the URL and mode 2, user info sends empty text, mode 1 and the ticket, and user-name lookups
 * send empty text plus the ticket. Most methods echo the program's output, its error text and any
 * failure to the console, and return null when anything after process setup fails.
 * GetUserInfoByTicket instead lets errors reach the caller, and Login and Logout also hand the
 * obtained URL to the operating system shell to open.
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
    public class TestSSOService : Contract.ISSOClientService
    {

        public const string ssoCreatorPath = "~/Files/ConnectedService/Test/TestConnectedService.exe";
        
        /// <summary>
        /// Returns empty text without running anything. A direct call with a string argument binds
        /// to this overload, but a call through ISSOClientService, whose member takes object,
        /// reaches the process-based GetUserNameByTicket(object) below.
        /// </summary>
        public string GetUserNameByTicket(string ticket)
        {
            return "";
        }

        /// <summary>
        /// Fetches the login URL and asks the operating system to open it with its default handler
        /// on the machine running this code.
        /// </summary>
        public void Login(string returnUrl)
        {
            try
            {
                var url = GetLoginUrl(returnUrl);

                // If GetLoginUrl returned null, Process.Start throws for the missing file name.
                // That error and any other is caught and written to the console, so it does not
                // reach the caller.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true  // استفاده از سیستم عامل برای باز کردن پروسه
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the logout URL, which is null if GetLogoutUrl failed inside its own try, whether
        /// or not opening it succeeded. It stays empty text only when GetLogoutUrl itself throws,
        /// for example from MapPath before its try.
        /// </summary>
        public string Logout(string returnUrl)
        {
            string result = "";
            try
            {
               result= GetLogoutUrl(returnUrl);

                Process.Start(new ProcessStartInfo
                {
                    FileName = result,
                    UseShellExecute = true  // استفاده از سیستم عامل برای باز کردن پروسه
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// Standard output and error redirection are fixed on here, which the stream reads and the
        /// encodings set below require.
        /// </summary>
        public string GetLoginUrl(string returnUrl)
        {

            using (Process startProcess = new Process())
            {

                startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                // Only two arguments are passed: "<url>" "0".
                startProcess.StartInfo.Arguments = $"\"{SSOHelper.EscapeArgument(returnUrl)}\" \"0\"";
                startProcess.StartInfo.UseShellExecute = false;
                startProcess.StartInfo.RedirectStandardOutput = true;
                startProcess.StartInfo.RedirectStandardError = true;
                startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                try
                {
                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    // Echoes the raw output and any non-blank error text to the console, which is
                    // the only trace of what the program reported.
                    Console.WriteLine("Output: " + result);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        Console.WriteLine("Error Output: " + error);
                    }

                    var returnResult = JsonConvert.DeserializeObject<string>(result);
                    // An empty or null result is logged but still returned unchanged.
                    if (string.IsNullOrEmpty(returnResult))
                    {
                        Console.WriteLine("Deserialized result is empty.");
                    }

                    return returnResult;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Works like GetLoginUrl except that the second argument is mode 2.
        /// </summary>
        public string GetLogoutUrl(string returnUrl)
        {

            using (Process startProcess = new Process())
            {

                startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                startProcess.StartInfo.Arguments = $"\"{SSOHelper.EscapeArgument(returnUrl)}\" \"2\"";
                startProcess.StartInfo.UseShellExecute = false;
                startProcess.StartInfo.RedirectStandardOutput = true;
                startProcess.StartInfo.RedirectStandardError = true;
                startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                try
                {
                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    Console.WriteLine("Output: " + result);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        Console.WriteLine("Error Output: " + error);
                    }

                    var returnResult = JsonConvert.DeserializeObject<string>(result);
                    if (string.IsNullOrEmpty(returnResult))
                    {
                        Console.WriteLine("Deserialized result is empty.");
                    }

                    return returnResult;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// There is no try and no stderr redirection here, so start and parse failures reach the
        /// caller.
        /// </summary>
        public async Task<SSOUserViewModel> GetUserInfoByTicket(object ticket)
        {
            Process cmdProcess = new Process();
            cmdProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
            // Produces "" "1" "<ticket>", the same three-argument form the Daldevel client sends
            // for user info.
            cmdProcess.StartInfo.Arguments = $"\"{string.Empty}\" \"{1}\" \"{SSOHelper.EscapeArgument(ticket)}\"";

            cmdProcess.StartInfo.UseShellExecute = false;
            cmdProcess.StartInfo.RedirectStandardOutput = true;
            cmdProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;

            cmdProcess.Start();

            var resultstr = cmdProcess.StandardOutput.ReadToEnd();

            // تنظیم کدگذاری خروجی کنسول
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            var result = JsonConvert.DeserializeObject<SSOUserViewModel>(resultstr);

            cmdProcess.WaitForExit();

            // The body is synchronous; awaiting the completed task only wraps the parsed model.
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Despite its name, this runs synchronously. It sends the same two arguments as
        /// GetUserNameByTicket(object), empty text and the escaped ticket, with no mode number.
        /// </summary>
        public string GetUserNameByTicketAsync(object ticket)
        {
            using (Process startProcess = new Process())
            {

                startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                startProcess.StartInfo.Arguments = $"\"{string.Empty}\" \"{SSOHelper.EscapeArgument(ticket)}\"";
                startProcess.StartInfo.UseShellExecute = false;
                startProcess.StartInfo.RedirectStandardOutput = true;
                startProcess.StartInfo.RedirectStandardError = true;
                startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                try
                {
                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    Console.WriteLine("Output: " + result);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        Console.WriteLine("Error Output: " + error);
                    }

                    var returnResult = JsonConvert.DeserializeObject<string>(result);
                    if (string.IsNullOrEmpty(returnResult))
                    {
                        Console.WriteLine("Deserialized result is empty.");
                    }

                    return returnResult;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// This is the overload reached through ISSOClientService. It passes "" "&lt;ticket&gt;"
        /// with no mode argument and returns the parsed name, or null on any failure after setup.
        /// </summary>
        public string GetUserNameByTicket(object ticket)
        {
            using (Process startProcess = new Process())
            {

                startProcess.StartInfo.FileName = HostingEnvironment.MapPath(ssoCreatorPath);
                startProcess.StartInfo.Arguments = $"\"{string.Empty}\" \"{SSOHelper.EscapeArgument(ticket)}\"";
                startProcess.StartInfo.UseShellExecute = false;
                startProcess.StartInfo.RedirectStandardOutput = true;
                startProcess.StartInfo.RedirectStandardError = true;
                startProcess.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                startProcess.StartInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;

                try
                {
                    startProcess.Start();

                    string result = startProcess.StandardOutput.ReadToEnd();
                    string error = startProcess.StandardError.ReadToEnd();

                    startProcess.WaitForExit();

                    Console.WriteLine("Output: " + result);
                    if (!string.IsNullOrWhiteSpace(error))
                    {
                        Console.WriteLine("Error Output: " + error);
                    }

                    // The output must be a JSON string literal; anything else throws into the
                    // catch and produces null.
                    var returnResult = JsonConvert.DeserializeObject<string>(result);
                    if (string.IsNullOrEmpty(returnResult))
                    {
                        Console.WriteLine("Deserialized result is empty.");
                    }

                    return returnResult;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                    return null;
                }
            }
        }
    }
}

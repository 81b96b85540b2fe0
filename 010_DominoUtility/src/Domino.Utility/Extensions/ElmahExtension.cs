/*
 * Wraps outgoing SMTP mail and exception-swallowing execution. Each SendEmail overload first
 * probes web connectivity. It then builds a UTF-8 HTML message from a fixed sender and sets up an
 * SSL SmtpClient from app settings. The send goes through ExecuteHandler.TryExecute, so an
 * exception during sending becomes a false result. ExecuteHandler's overloads run a delegate and
 * catch every exception, reporting it to Elmah only in development or when SystemConfigs enables
 * Elmah. ExceptionExtensions sort an exception into an ExceptionType, or into a readable message,
 * using the same type tests.
 */
using Domino.CommonResource.Constants;
using Domino.Utility.Helper;
using Elmah;
using HtmlAgilityPack;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Domino.Utility.Extensions
{
    public static class EmailHandler
    {
        /// <summary>
        /// These settings are read once, when the class is first used, so later changes to app
        /// settings are not seen; SmtpPort stays a string and is parsed again on each send.
        /// </summary>
        private static readonly string SmtpServer = ConfigurationManager.AppSettings["SmtpServer"];
        private static readonly string SmtpPort = ConfigurationManager.AppSettings["SmtpPort"];
        private static readonly string FromEmailAddress = "noreply@mailsender.example";
        private static readonly string FromEmailPassword = ConfigurationManager.AppSettings["FromEmailPassword"];
        /// <summary>
        /// Sends bodyText as HTML to one recipient. It returns false without throwing when the
        /// connectivity probe fails, the address is blank or the port setting is not an integer,
        /// and also when sending throws.
        /// </summary>
        public static bool SendEmail(string receiverEmail, string subject, string bodyText)
        {
            if (!IsInternetAvailable())
                return false;
            if (string.IsNullOrWhiteSpace(receiverEmail)) return false;
            // A port setting of "587" parses to 587; a missing or non-numeric setting ends the
            // call here with false.
            if (!int.TryParse(SmtpPort, out var port)) return false;

            var message = new System.Net.Mail.MailMessage
            {

                From = new System.Net.Mail.MailAddress(FromEmailAddress.Trim()),
                Subject = subject,
                SubjectEncoding = System.Text.Encoding.UTF8,
                IsBodyHtml = true,
                Body = bodyText,
                BodyEncoding = System.Text.Encoding.UTF8
            };
            // MailAddress parsing runs outside TryExecute, so a malformed receiverEmail throws to
            // the caller instead of returning false.
            message.To.Add(new System.Net.Mail.MailAddress(receiverEmail));



            var smtpClient = new System.Net.Mail.SmtpClient(SmtpServer, port)
            {
                Credentials = new System.Net.NetworkCredential(FromEmailAddress, FromEmailPassword),
                EnableSsl = true
            };


            return ExecuteHandler.TryExecute(
                            tryFunc: () =>
                            {
                                // The client is disposed inside the delegate, whether Send returns
                                // or throws.
                                using (smtpClient) { smtpClient.Send(message); };
                                return true;
                            },
                            catchFunc: () => false);
        }

        /// <summary>
        /// Extension form called on the template body, which is sent with a fixed subject. It does
        /// no blank-address check, and an unparsable port throws an exception rather than returning
        /// false.
        /// </summary>
        public static bool SendEmail(this string emailTemplate, string email)
        {
            if (!IsInternetAvailable()) return false;

            var message = new System.Net.Mail.MailMessage
            {
                From = new System.Net.Mail.MailAddress(FromEmailAddress.Trim()),
                Subject = "رمز یکبار مصرف",
                SubjectEncoding = System.Text.Encoding.UTF8,
                IsBodyHtml = true,
                Body = emailTemplate,
                BodyEncoding = System.Text.Encoding.UTF8
            };
            // A null or malformed address throws here, before any send is attempted.
            message.To.Add(new System.Net.Mail.MailAddress(email));

            using (var smtpClient = new System.Net.Mail.SmtpClient(SmtpServer))
            {
                if (int.TryParse(SmtpPort, out int port))
                {
                    smtpClient.Port = port;
                }
                else
                {
                    throw new Exception("Invalid SMTP port.");
                }
                smtpClient.Credentials = new System.Net.NetworkCredential(FromEmailAddress, FromEmailPassword);
                smtpClient.EnableSsl = true;

                // Only exceptions thrown by Send become false; the using block disposes the client
                // after TryExecute returns.
                return ExecuteHandler.TryExecute(
                            tryFunc: () =>
                            {
                                smtpClient.Send(message);
                                return true;
                            },
                            catchFunc: () => false);
            }
        }

        /// <summary>
        /// Treats the machine as online when a GET to a fixed public address opens a response
        /// stream; any exception, such as a DNS or timeout failure, gives false. It runs before
        /// every send and blocks for the length of that request.
        /// </summary>
        private static bool IsInternetAvailable()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (var stream = client.OpenRead("http://www.google.com"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Maps an exception by its runtime type; subclasses of IOException fall into the first
        /// case, and any type not listed becomes Other.
        /// </summary>
        public static CommonResource.Enums.ExceptionType GetExceptionType(this Exception exception)
        {
            switch (exception)
            {
                case IOException ex:
                    // This HResult is the one treated as a full disk; every other IOException
                    // counts as a general disk I/O error.
                    if (exception.HResult == -2147024857)
                        return CommonResource.Enums.ExceptionType.DiskIsFull;
                    return CommonResource.Enums.ExceptionType.DiskIOError;
                case OutOfMemoryException _:
                    return CommonResource.Enums.ExceptionType.OutOfMemory;
                case LiteDB.LiteException _:
                    return CommonResource.Enums.ExceptionType.DataBase;
                default:
                    return CommonResource.Enums.ExceptionType.Other;
            }
        }

        /// <summary>
        /// Uses the same type tests and HResult check as GetExceptionType, so a case added to one
        /// usually needs the matching case in the other.
        /// </summary>
        public static string CheckLiteDbException(this Exception exception)
        {
            switch (exception)
            {
                case IOException ex:
                    if (exception.HResult == -2147024857)
                        return "Error saving data to LiteDB: Disk is full." + ex.Message;
                    return $"I/O error: {ex.Message}";

                case OutOfMemoryException ex:
                    return $"Out of memory: {ex.Message}";

                case LiteDB.LiteException ex:
                    return $"DataBase Error: {ex.Message}";

                default:
                    return exception.Message;
            }
        }
    }

    /// <summary>
    /// Runs delegates and swallows every exception they throw, so callers need no try block. The
    /// exception is reported through Elmah's current-context signal only when
    /// EnvironmentData.IsDevelopment or the EnableElmah setting is true; otherwise it is dropped
    /// silently.
    /// </summary>
    public static class ExecuteHandler
    {
        public static void TryExecute(this Action tryAction)
        {
            try
            {
                tryAction();
            }
            catch (Exception ex)
            {
                // The development flag is tested first, so when it is true the SystemConfigs
                // lookup is skipped.
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }
        public static async Task TryExecuteAsync(this Func<Task> tryAction)
        {
            try
            {
                // The task is awaited inside the try, so both a synchronous throw and a faulted
                // task are caught.
                await tryAction();
            }
            catch (Exception ex)
            {
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }

        public static void TryExecute(this Action tryAction, Action catchAction)
        {
            try
            {
                tryAction();
            }
            catch (Exception ex)
            {
                // The fallback runs before the report; if catchAction itself throws, that
                // exception escapes and the original one is never reported.
                catchAction();
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }

        public static async Task TryExecuteAsync(this Func<Task> tryAction, Func<Task> catchAction)
        {
            try
            {
                await tryAction();
            }
            catch (Exception ex)
            {
                // As in the synchronous form, a catchAction that throws escapes and skips the
                // report.
                await catchAction();
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }

        public static T TryExecute<T>(this Func<T> tryFunc)
        {
            try
            {
                return tryFunc();
            }
            catch (Exception ex)
            {
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
                // On failure the result is default(T): false for bool, null for reference types, 0
                // for numbers.
                return default;
            }
        }

        public static T TryExecute<T>(this Func<T> tryFunc, Func<T> catchFunc)
        {
            try
            {
                return tryFunc();
            }
            catch (Exception ex)
            {
                if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
                    ErrorSignal.FromCurrentContext().Raise(ex);
                // Here the report comes before the fallback, the reverse of the Action overloads,
                // and the fallback's value is what the caller gets.
                return catchFunc();
            }
        }
    }
}

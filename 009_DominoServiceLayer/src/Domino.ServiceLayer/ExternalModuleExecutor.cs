using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// پوشه ها و نام های اجرای ماژول های بیرونی اتصال ها
    /// </summary>
    public static class SettingsGenerator
    {
        /// <summary>
        /// پوشه ماژول های بیرونی (هر ماژول در پوشه ای هم نام پرونده اجرایی خود)
        /// </summary>
        public const string ExternalModuleFolder = "~/Files/ExternalModules/";
    }

    /// <summary>
    /// اجرای رویه ذخیره شده فهرست انتخابی پارامترهای اتصال
    /// </summary>
    public static class SqlStoredProcedureConstants
    {
        public const string PeriodIdInputName = "@periodId";

        /// <summary>
        /// پس از نام رویه: پارامتر دوره آن
        /// </summary>
        public const string StoredProcedureSeperator = " " + PeriodIdInputName;
    }

    /// <summary>
    /// نام پوشه اجرای هر بار اتصال
    /// </summary>
    public static class ConnectionDateExtensions
    {
        public static string ToFullDateTimeString(this DateTime dateTime)
        {
            // Fixed-width with milliseconds, so folder names sort in time order and runs within
            // the same second get distinct names.
            return dateTime.ToString("yyyy-MM-dd-HH-mm-ss-fff");
        }
    }

    /// <summary>
    /// اجرای ماژول بیرونی اتصال: پرونده اجرایی با پوشه خروجی، دوره و مقادیر پارامترها اجرا می شود و
    /// خروجی ها (پرونده های json و message.txt) را در پوشه خروجی می نویسد؛ کد خروج آن نتیجه است
    /// (0 موفق، -1 پیام در message.txt، 1 بدون خروجی)
    /// </summary>
    public static class ExternalModuleExecutor
    {
        /// <summary>
        /// کد نتیجه وقتی پرونده اجرایی ماژول پیدا نشود
        /// </summary>
        public const int ModuleNotFound = -2;

        /// <summary>
        /// Blocks until the process exits, with no time limit, and returns its exit code, or
        /// ModuleNotFound when the executable is missing.
        /// </summary>
        public static int ExecuteModule(string executablePath, List<string> parameters, string moduleFolderName, string folderName,
            int periodId, string connectionName, string processId)
        {
            // MapPath takes forward slashes; when it returns null, the path is used unmapped.
            var executable = HostingEnvironment.MapPath(executablePath.Replace('\\', '/')) ?? executablePath;
            if (!File.Exists(executable))
            {
                Logger.WriteEntry("External module not found", $"{connectionName}: {executable}");
                return ModuleNotFound;
            }

            var outputVirtualFolder = string.IsNullOrWhiteSpace(folderName) ? moduleFolderName : $"{moduleFolderName}\\{folderName}";
            var outputFolder = HostingEnvironment.MapPath(outputVirtualFolder.Replace('\\', '/')) ?? outputVirtualFolder;
            Directory.CreateDirectory(outputFolder);

            // Arguments always start with the output folder and the period; a null parameter list
            // adds nothing.
            var arguments = new List<string> { outputFolder, periodId.ToString() };
            arguments.AddRange(parameters ?? new List<string>());

            using (var process = new System.Diagnostics.Process())
            {
                process.StartInfo.FileName = executable;
                process.StartInfo.Arguments = string.Join(" ", arguments.Select(Quote));
                process.StartInfo.WorkingDirectory = outputFolder;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    Logger.WriteEntry("External module finished", $"{connectionName} ({processId}): exit code {process.ExitCode}");
                }
                return process.ExitCode;
            }
        }

        private static string Quote(string argument)
        {
            // Quotes that follow a backslash are escaped first, then every quote. So x\"y becomes
            // "x\\\"y", which parses back to x\"y. Null becomes an empty quoted argument.
            return "\"" + (argument ?? string.Empty).Replace("\\\"", "\\\\\"").Replace("\"", "\\\"") + "\"";
        }
    }
}

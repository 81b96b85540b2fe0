using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// ثبت رویدادها در فایل ApplicationLogs/{title}.txt سایت (همان که ReportGeneratorService می خواند؛ بیرون از سایت، کنار برنامه)
    /// </summary>
    public static class Logger
    {
        private static readonly object SyncRoot = new object();

        // در سایت، پوشه پایه برنامه همان ریشه سایت است
        public static string LogFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationLogs");

        public static void WriteEntry(string title, params string[] lines)
        {
            var entry = new StringBuilder()
                .AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}]", DateTime.Now, title)
                .AppendLine();

            // a trailing null (as callers pass for "no details") adds no line: the readers resume from the last line
            foreach (var line in (lines ?? new string[0]).Where(line => line != null))
                entry.Append('\t').AppendLine(line);

            try
            {
                lock (SyncRoot)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, title + ".txt"), entry.ToString(), Encoding.UTF8);
                }
            }
            catch (IOException e)
            {
                Trace.TraceError("Logger could not write to {0}: {1}{2}{3}", LogFolder, e.Message, Environment.NewLine, entry);
            }
            catch (UnauthorizedAccessException e)
            {
                Trace.TraceError("Logger could not write to {0}: {1}{2}{3}", LogFolder, e.Message, Environment.NewLine, entry);
            }
        }
    }
}

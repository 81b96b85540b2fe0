using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// ثبت رویدادها در فایل روزانه App_Data/Logs/yyyy-MM-dd.log سایت (بیرون از سایت، کنار برنامه)
    /// </summary>
    public static class Logger
    {
        private static readonly object SyncRoot = new object();

        // در سایت، پوشه پایه برنامه همان ریشه سایت است
        public static string LogFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Logs");

        public static void WriteEntry(string title, params string[] lines)
        {
            var entry = new StringBuilder()
                .AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}]", DateTime.Now, title)
                .AppendLine();

            foreach (var line in lines ?? new string[0])
                entry.Append('\t').AppendLine(line);

            try
            {
                lock (SyncRoot)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), entry.ToString(), Encoding.UTF8);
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

/*
 * Captures the machine name, a development flag and a host name once, when the class is first
 * used.
 */
using System.Web.Configuration;
using System.Web.Hosting;

namespace Domino.CommonResource.Constants
{
    public class EnvironmentData
    {
        public static string MachineName = GetMachineName();
        /// <summary>
        /// Static fields initialize in textual order, and GetHostName reads IsDevelopment. If this
        /// field were declared after HostName, it would still be false at that point.
        /// </summary>
        public static bool IsDevelopment = GetIsDevelopmentState();
        public static string HostName = GetHostName();

        private static string GetMachineName()
        {
            return System.Environment.MachineName;
        }
        private static string GetHostName()
        {
            if (!IsDevelopment)
                return "10.0.0.10";
            return "devhost.example";
        }

        private static bool GetIsDevelopmentState()
        {
            // Mono's System.Web lacks HostingEnvironment.IsDevelopmentEnvironment: read it where the framework has it.
            return typeof(HostingEnvironment).GetProperty("IsDevelopmentEnvironment")?.GetValue(null) as bool? ?? false;
        }

    }

}

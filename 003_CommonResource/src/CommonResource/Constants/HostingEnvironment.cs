using System.Web.Configuration;
using System.Web.Hosting;

namespace Domino.CommonResource.Constants
{
    public class EnvironmentData
    {
        public static string MachineName = GetMachineName();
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
            return HostingEnvironment.IsDevelopmentEnvironment;
        }

    }

}

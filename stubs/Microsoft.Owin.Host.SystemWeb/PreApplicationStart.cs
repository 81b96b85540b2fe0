// Stand-in for Microsoft.Owin.Host.SystemWeb's start-up (not served by NuGet here): before the application starts,
// ASP.NET calls Initialize (PreApplicationStartMethod), which runs, as the OWIN host would, the Configuration
// method of each class named by an [assembly: OwinStartup(...)] attribute (or the attribute's MethodName).
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using Microsoft.Owin;
using Microsoft.Owin.Builder;

[assembly: PreApplicationStartMethod(typeof(Microsoft.Owin.Host.SystemWeb.PreApplicationStart), "Initialize")]

namespace Microsoft.Owin.Host.SystemWeb
{
    public static class PreApplicationStart
    {
        public static void Initialize()
        {
            var assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>();
            RunStartups(assemblies);
        }

        public static void RunStartups(System.Collections.Generic.IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Where(a => !a.IsDynamic))
            {
                foreach (OwinStartupAttribute attribute in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                {
                    var startup = Activator.CreateInstance(attribute.StartupType);
                    var methodName = string.IsNullOrEmpty(attribute.MethodName) ? "Configuration" : attribute.MethodName;
                    var method = attribute.StartupType.GetMethod(methodName, new[] { typeof(global::Owin.IAppBuilder) });
                    if (method == null)
                        throw new EntryPointNotFoundException(attribute.StartupType.FullName + "." + methodName + "(IAppBuilder)");

                    method.Invoke(startup, new object[] { new AppBuilder() });
                }
            }
        }
    }
}

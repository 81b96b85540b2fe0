using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Hosting;
using Domino.Utility.Helper;

namespace Domino.Tests.Web
{
    // SystemConfigs reads ~/SecurityConfig.json once, through HostingEnvironment.MapPath: load it from the site root
    // (012's Domino.Web folder) as the web host would, then leave no site set behind (the app path is process-wide).
    internal static class SiteSettings
    {
        /// <summary>
        /// Lazy, so the static constructor is run once per process, however many test classes call
        /// Load.
        /// </summary>
        private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "012_DominoWeb"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            root = Path.Combine(root, "012_DominoWeb", "src", "Domino.Web");

            // The app path needs the trailing separator. Both values are set before SystemConfigs'
            // static constructor runs, so its MapPath call resolves under the site root.
            AppDomain.CurrentDomain.SetData(".appPath", root + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // MapPath goes through this request, which joins paths onto the site root.
            HttpContext.Current = new HttpContext(new SiteRequest(root));
            try
            {
                // A static constructor runs only once, so it must run here while the site paths
                // are set.
                RuntimeHelpers.RunClassConstructor(typeof(SystemConfigs).TypeHandle);
            }
            finally
            {
                // Cleared even if the constructor throws, so no other test sees a site path.
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
                UseTheTestsConfiguration();
            }
            return true;
        });

        public static void Load() => _ = Loaded.Value;

        /// <summary>
        /// Once a site path has been set (here or by other tests), Mono's System.Web has put its HttpConfigurationSystem
        /// in place of the client one, and the tests' App.config settings (the databases at 127.0.0.1) read empty.
        /// </summary>
        internal static void UseTheTestsConfiguration()
        {
            // A private static field, reached by reflection. If either lookup fails, nothing is
            // changed.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            // Replaced only when another configuration system has taken its place; the constructor
            // is non-public, hence the true.
            if (configSystem != null && client != null && !client.IsInstanceOfType(configSystem.GetValue(null)))
                configSystem.SetValue(null, Activator.CreateInstance(client, true));
        }

        private sealed class SiteRequest : SimpleWorkerRequest
        {
            private readonly string root;

            public SiteRequest(string root) : base("/", root, "default.aspx", "", new StringWriter()) => this.root = root;

            /// <summary>
            /// The leading slash is dropped so Path.Combine does not treat the path as rooted and
            /// ignore root.
            /// </summary>
            public override string MapPath(string path) => Path.Combine(root, path.TrimStart('/'));
        }
    }
}

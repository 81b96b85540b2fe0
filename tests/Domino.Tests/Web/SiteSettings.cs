using System;
using System.IO;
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
        private static readonly Lazy<bool> Loaded = new Lazy<bool>(() =>
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "012_DominoWeb"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            root = Path.Combine(root, "012_DominoWeb", "src", "Domino.Web");

            AppDomain.CurrentDomain.SetData(".appPath", root + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new SiteRequest(root));
            try
            {
                RuntimeHelpers.RunClassConstructor(typeof(SystemConfigs).TypeHandle);
            }
            finally
            {
                HttpContext.Current = null;
                AppDomain.CurrentDomain.SetData(".appPath", null);
                AppDomain.CurrentDomain.SetData(".appVPath", null);
                Domino.Tests.ServiceLayer.Services.AppServices.UseTheTestsConfiguration();
            }
            return true;
        });

        public static void Load() => _ = Loaded.Value;

        private sealed class SiteRequest : SimpleWorkerRequest
        {
            private readonly string root;

            public SiteRequest(string root) : base("/", root, "default.aspx", "", new StringWriter()) => this.root = root;

            public override string MapPath(string path) => Path.Combine(root, path.TrimStart('/'));
        }
    }
}

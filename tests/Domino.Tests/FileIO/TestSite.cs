using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Domino.Tests.FileIO
{
    // A site root in a temp folder: HostingEnvironment.MapPath("~/...") maps into it, as the jobs expect under the web host.
    // The app path is process-wide, so the classes using a site share one collection (they run one at a time).
    public sealed class TestSite : IDisposable
    {
        public TestSite()
        {
            // A fresh folder per site, so files from an earlier site can never be found under this
            // one.
            Root = Path.Combine(Path.GetTempPath(), "domino-fileio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // The app path ends in a separator so "~/x" maps to Root plus "x"; both values stay
            // set process-wide until Dispose.
            AppDomain.CurrentDomain.SetData(".appPath", Root + Path.DirectorySeparatorChar);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // Code that reads the current request finds one whose MapPath resolves into Root.
            HttpContext.Current = new HttpContext(new WorkerRequest(Root));
        }

        public string Root { get; }

        public string MapPath(string virtualPath) => HostingEnvironment.MapPath(virtualPath);

        public void Dispose()
        {
            // The context is cleared first, so nothing maps into the folder while it is being
            // deleted.
            HttpContext.Current = null;
            // While a site is set, Mono's WebConfigurationManager reads the site's web.config instead of the tests' settings.
            AppDomain.CurrentDomain.SetData(".appPath", null);
            AppDomain.CurrentDomain.SetData(".appVPath", null);
            Domino.Tests.Web.SiteSettings.UseTheTestsConfiguration();
            Directory.Delete(Root, true);
        }

        private sealed class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string root;

            public WorkerRequest(string root) : base("/", root, "default.aspx", "", new StringWriter())
            {
                this.root = root;
            }

            /// <summary>
            /// The leading '/' is trimmed because Path.Combine drops Root for a rooted second path:
            /// "/App_Data/a.txt" becomes Root/App_Data/a.txt.
            /// </summary>
            public override string MapPath(string path) => Path.Combine(root, path.TrimStart('/'));
        }
    }
}

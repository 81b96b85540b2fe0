// Stand-in for System.Web.Optimization's BundleTable and BundleCollection (Microsoft.AspNet.Web.Optimization,
// not served by NuGet here): the application's table of bundles, which Domino leaves empty.
using System.Collections.ObjectModel;

namespace System.Web.Optimization
{
    public class Bundle
    {
        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; private set; }
    }

    public class BundleCollection : Collection<Bundle>
    {
    }

    public static class BundleTable
    {
        private static readonly BundleCollection _bundles = new BundleCollection();

        public static BundleCollection Bundles
        {
            get { return _bundles; }
        }
    }
}

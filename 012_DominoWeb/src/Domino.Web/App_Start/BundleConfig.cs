/*
 * Registers no script or style bundles; RegisterBundles leaves the collection untouched.
 */
using System.Web.Optimization;

namespace Domino.Web
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {

        }
    }
}

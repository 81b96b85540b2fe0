// Stand-in for Microsoft.Owin.Builder.AppBuilder (Microsoft.Owin, not served by NuGet here): the IAppBuilder the
// host hands to Startup.Configuration, holding the application's properties.
using System.Collections.Generic;
using Owin;

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();

        public IDictionary<string, object> Properties
        {
            get { return _properties; }
        }
    }
}

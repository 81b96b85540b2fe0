// Stand-in for Microsoft.Owin.OwinStartupAttribute (Microsoft.Owin, not served by NuGet here): names the class
// whose Configuration(IAppBuilder) method the OWIN host runs at start.
using System;

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType) : this(string.Empty, startupType, string.Empty)
        {
        }

        public OwinStartupAttribute(string friendlyName, Type startupType, string methodName)
        {
            FriendlyName = friendlyName;
            StartupType = startupType;
            MethodName = methodName;
        }

        public string FriendlyName { get; private set; }
        public Type StartupType { get; private set; }
        public string MethodName { get; private set; }
    }
}

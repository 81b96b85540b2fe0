// Stand-in for SimpleInjector.Integration.Web.WebRequestLifestyle (SimpleInjector.Integration.Web 3.x, not served
// by NuGet here): one scope per HTTP request, kept in HttpContext.Items and disposed when the request ends
// (by SimpleInjectorWebRequestHttpModule, registered in Web.config).
using System;
using System.Web;

namespace SimpleInjector.Integration.Web
{
    public sealed class WebRequestLifestyle : ScopedLifestyle
    {
        internal static readonly object ScopeKey = new object();

        public WebRequestLifestyle() : this(true)
        {
        }

        public WebRequestLifestyle(bool disposeInstances) : base("Web Request", disposeInstances)
        {
        }

        protected override Func<Scope> CreateCurrentScopeProvider(Container container)
        {
            return () => GetOrCreateScope(container, HttpContext.Current);
        }

        protected override Scope GetCurrentScopeCore(Container container)
        {
            return GetOrCreateScope(container, HttpContext.Current);
        }

        private static Scope GetOrCreateScope(Container container, HttpContext context)
        {
            if (context == null)
            {
                return null;
            }

            var scope = context.Items[ScopeKey] as Scope;
            if (scope == null)
            {
                scope = new Scope(container);
                context.Items[ScopeKey] = scope;
            }

            return scope;
        }

        internal static void CleanUpWebRequest(HttpContext context)
        {
            var scope = context.Items[ScopeKey] as Scope;
            if (scope != null)
            {
                context.Items.Remove(ScopeKey);
                scope.Dispose();
            }
        }
    }
}

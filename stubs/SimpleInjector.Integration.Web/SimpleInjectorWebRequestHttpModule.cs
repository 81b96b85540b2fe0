// Stand-in for SimpleInjector.Integration.Web.SimpleInjectorWebRequestHttpModule (SimpleInjector.Integration.Web 3.x,
// not served by NuGet here): disposes the request's WebRequestLifestyle scope at the end of the request.
using System;
using System.Web;

namespace SimpleInjector.Integration.Web
{
    public sealed class SimpleInjectorWebRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) => WebRequestLifestyle.CleanUpWebRequest(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }
    }
}

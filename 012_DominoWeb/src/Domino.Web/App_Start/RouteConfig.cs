/*
 * Sets up MVC routing: lowercase URLs without trailing slashes, attribute routes, and a
 * conventional controller/action/id fallback.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace Domino.Web
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.AppendTrailingSlash = false;
            routes.LowercaseUrls = true;

            routes.MapMvcAttributeRoutes();

            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Example: "/" resolves to Home.Index, and "/orders/edit/5" to Orders.Edit with id 5.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}

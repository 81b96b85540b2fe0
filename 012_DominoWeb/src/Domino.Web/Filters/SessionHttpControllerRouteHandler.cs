/*
 * Route handler that gives each matched Web API request a SessionControllerHandler, making
 * HttpContext session state available to those controllers.
 */
using System.Web;
using System.Web.Http.WebHost;
using System.Web.Routing;

namespace Domino.Web.Filters
{
    public class SessionHttpControllerRouteHandler : HttpControllerRouteHandler
    {
        protected override IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new SessionControllerHandler(requestContext.RouteData);
        }
    }
}

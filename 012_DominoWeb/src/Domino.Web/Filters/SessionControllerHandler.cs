/*
 * Web API controller handler marked IRequiresSessionState, so ASP.NET loads session state for the
 * API requests it serves.
 */
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace Domino.Web.Filters
{
    public class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionControllerHandler(RouteData routeData) : base(routeData)
        {
        }
    }
}

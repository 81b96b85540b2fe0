/*
 * Lets a Web API action run only when the caller's token belongs to a system administrator; every
 * other caller gets the custom Unauthorized status.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.Utility.Extensions;

namespace Domino.Security.Filters
{
    public class OnlyAdminPermissionAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            base.OnActionExecuting(actionContext);

            var authorizationType = actionContext.GetAuthorizationType();
            // A request with no authorization type is refused outright; unlike AccessAttribute,
            // there is no fallback to the framework's check.
            if (authorizationType == AuthorizationType.None)
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.Unauthorized);
            }
            else
            {
                var token = actionContext.ReadTokenValue(authorizationType);

                // A value that is not a token of the detected type is refused as well.
                if (!TokenProvider.IsAuthorizationToken(token, authorizationType))
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.Unauthorized);
                }
                else
                {
                    token = TokenProvider.CleanToken(token, authorizationType);

                    // The user info comes from the cleaned token and IsSystemAdmin decides; for
                    // admins the response stays null, so the action runs.
                    var userInfo = TokenProvider.GetUserInfo(token, authorizationType);

                    if (!userInfo.IsSystemAdmin())
                    {
                        actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.Unauthorized);
                    }

                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}

/*
 * Web API action filter that sets up the session on first use for a request with a valid token in
 * secure mode. It stores the user name under "UserId". If no token is stored yet, it fetches an
 * anti-forgery token from ITokenService, keeps it under "Aft" and adds it to the request headers
 * as "RAFT". It never blocks the action.
 */
namespace Domino.Web.Filters
{
    using Domino.Utility.Extensions;
    using Domino.Security.Handler;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using System.Web;
    using System.Web.SessionState;
    using Domino.Security.Utility;
    using Domino.Utility.Helper;
    using Domino.CommonResource.Enums;

    public class AttachCurrentDataAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Get the ITokenService object from DI container
            var tokenProvider = (ITokenService)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));
            var authType = actionContext.GetAuthorizationType();
            // Requests without a scheme or with an invalid token pass through untouched.
            if (authType != AuthorizationType.None)
            {
                var token = actionContext.ReadTokenValue(authType);
                if (!TokenProvider.IsAuthorizationToken(token, authType))
                {
                    base.OnActionExecuting(actionContext);
                    return;
                }

                var miniTokenUserInfo = TokenProvider.GetUserInfo(token, authType);
                if (SystemConfigs.SecureMode && miniTokenUserInfo != null)
                {
                    HttpSessionState session = HttpContext.Current.Session;
                    // Runs once per session: after UserId is set, later requests skip both writes,
                    // so the stored token is not refreshed.
                    if (session != null && session["UserId"] == null)
                    {
                        session["UserId"] = miniTokenUserInfo.UserName;

                        if (session["Aft"] == null)
                        {
                            var aft = tokenProvider.GetAntiForgeryToken(miniTokenUserInfo.UserName, session.SessionID);

                            session["Aft"] = aft;
                            actionContext.Request.Headers.Add("RAFT", aft);
                        }
                    }
                }
            }

            base.OnActionExecuting(actionContext);
        }

    }
}

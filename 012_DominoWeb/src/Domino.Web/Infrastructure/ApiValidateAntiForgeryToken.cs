/*
 * Web API authorization filter that, in secure mode, checks POST requests for an anti-forgery
 * header. The header must match the token ITokenService issues for the caller's user name and
 * session id. A missing header or a mismatch sets a response with the custom InvalidAft status,
 * which stops the action. The standard AuthorizeAttribute check still runs afterwards.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using Domino.CommonResource.Enums;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.Utility.Extensions;

namespace Domino.Web.Filters
{
    public class ApiValidateAntiForgeryToken: AuthorizeAttribute
    {
        private static readonly string HeaderName = "__RequestVerificationToken";

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (!Utility.Helper.SystemConfigs.SecureMode)
                return;

            //  Only validate POSTs
            if (actionContext.Request.Method == HttpMethod.Post)
            {

                var headers = actionContext.Request.Headers;
                // Only the first value counts when the header repeats.
                var tokenValue = headers.Contains(HeaderName) ? headers.GetValues(HeaderName).FirstOrDefault() : null;

                if (tokenValue == null)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                }
                else
                {
                    var authType = actionContext.GetAuthorizationType();
                    // Without an authorization scheme there is no user to look up, so the request
                    // fails early.
                    if (authType == AuthorizationType.None)
                    {
                        actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                        base.OnAuthorization(actionContext);
                        return;
                    }
                        
                    var miniTokenUserInfo = TokenProvider.GetUserInfo(actionContext.ReadTokenValue(authType), authType);

                    var tokenService = (ITokenService)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));
                    // AttachCurrentDataAttribute obtains the token through the same call and keeps
                    // it in the session under "Aft".
                    var aft = tokenService.GetAntiForgeryToken(miniTokenUserInfo.UserName, HttpContext.Current.Session.SessionID);

                    // Ordinal, case-sensitive comparison; an empty expected token always fails.
                    if (string.IsNullOrWhiteSpace(aft) || !string.Equals(aft, tokenValue))
                    {
                        actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                    }
                }

            }

            // The base check can replace the InvalidAft response with 401 when the user is not
            // authorized.
            base.OnAuthorization(actionContext);
        }
    }
}

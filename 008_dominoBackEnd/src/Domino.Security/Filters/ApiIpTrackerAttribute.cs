/*
 * Rejects authenticated Web API requests whose client IP differs from the network IP recorded in
 * the caller's token data. Actions marked AllowAnonymous are skipped. On a mismatch the request is
 * logged and answered with the custom IpError status instead of running the action.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Domino.Security.Utility;

namespace Domino.Security.Filters
{
    public class ApiIpTrackerAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {

            // Only attributes on the action itself are checked, so AllowAnonymous on the
            // controller class does not skip this filter.
            if (IsAllowAnonymous(actionContext))
            {
                base.OnActionExecuting(actionContext);
                return;
            }

            var ip = actionContext.GetClientIp();
            var authorizationType = actionContext.GetAuthorizationType();

            var currentData = TokenProvider.ReadTokenAsCurrentData(actionContext.ReadTokenValue(authorizationType), authorizationType);

            // Missing token data, or a token with no recorded IP, passes. The comparison is an
            // exact string match, so the same address written in another form counts as a
            // mismatch.
            if (currentData?.NetworkIp != null && !currentData.NetworkIp.Equals(ip))
            {
                // The log line carries the request URI, the current client IP and the IP stored in
                // the token.
                Logger.WriteEntry(Constants.DominoService, new[] { Constants.Exception, $"Request Uri : {actionContext.Request.RequestUri}", "Token Ip : " + ip, "Cookie Ip : " + currentData.NetworkIp });
                try
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.IpError);
                }
                catch (System.Exception e)
                {
                    // Any failure while building the response is logged with its stack trace and
                    // rethrown.
                    Logger.WriteEntry(Constants.DominoService, new[] { Constants.Exception, $"Request Uri : {actionContext.Request.RequestUri}", "Exception message : " + e.Message, "Inner stackTrace : " + e.StackTrace });
                    throw;
                }

                base.OnActionExecuting(actionContext);
                return;
            }
            base.OnActionExecuting(actionContext);

        }

        private bool IsAllowAnonymous(HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any();
        }
    }
}

/*
 * MVC counterpart of the Web API IP tracker. For actions without AllowAnonymous, it compares the
 * client IP with the network IP stored in the token data. On a mismatch it sets status code 574
 * and ends the response. Unlike the Web API version, it writes no log entry and reads the token
 * without passing the authorization type.
 */
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using System.Linq;
using System.Web.Mvc;

namespace Domino.Security.Filters
{
    public class MvcIpTrackerAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            if (IsAllowAnonymous(actionContext))
            {
                return;
            }
            var ip = actionContext.GetClientIp();
            var authorizationType = actionContext.GetAuthorizationType();

            var currentData = TokenProvider.ReadTokenAsCurrentData(actionContext.ReadTokenValue(), authorizationType);

            // Requests with no token data or no stored IP pass unchecked.
            if (currentData?.NetworkIp != null && !currentData.NetworkIp.Equals(ip))
            {
                actionContext.HttpContext.Response.StatusCode = 574;
                actionContext.HttpContext.Response.End();
                base.OnActionExecuting(actionContext);
                return;
            }
            base.OnActionExecuting(actionContext);
        }

        private bool IsAllowAnonymous(ActionExecutingContext actionContext)
        {
            // Looks only at the action method's attributes, inherited ones included.
            return actionContext.ActionDescriptor
                .GetCustomAttributes(typeof(AllowAnonymousAttribute), true)
                .OfType<AllowAnonymousAttribute>()
                .Any();
        }
    }
}

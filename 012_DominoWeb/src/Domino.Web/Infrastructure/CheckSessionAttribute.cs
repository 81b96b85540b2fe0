/*
 * Web API action filter that, in secure mode, answers SessionExpired when the session has no
 * "UserId". Actions or controllers that allow anonymous access are exempt, and a request with no
 * session at all passes.
 */
namespace Domino.Web.Filters
{
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using System.Web;
    using CommonResource.Enums;
    using Utility.Helper;

    public class CheckSessionAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {         
            // UserId is set by AttachCurrentDataAttribute and Application_PostAuthenticateRequest.
            if (SystemConfigs.SecureMode && !ShouldSkipAuthorization(actionContext))
            {              
                var session = HttpContext.Current.Session;
                
                if (session != null && session["UserId"] == null)
                { 
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.SessionExpired);
                }
            }
            base.OnActionExecuting(actionContext);
        }

        private static bool ShouldSkipAuthorization(HttpActionContext actionContext)
        {
            // Inherited attributes count, so AllowAnonymous on a base controller also exempts.
            return actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>(true).Any() || actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>(true).Any();
        }
    }
}

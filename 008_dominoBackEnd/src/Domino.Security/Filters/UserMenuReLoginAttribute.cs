/*
 * Runs before MVC actions. When the session holds an original employee id, it asks the token
 * service to set the UserMenuReLogin status for that user name. The id is converted to a string
 * and lower-cased before it is passed.
 */
using Domino.CommonResource.Enums;
using Domino.Security.Handler;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Mvc;

namespace Domino.Security.Filters
{
    public class UserMenuReLoginAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {

            var originalSessionEmployeeId = HttpContext.Current.Session["originalSessionEmployeeId"];
            // Without that session value, the filter changes nothing.
            if (originalSessionEmployeeId != null)
            {
                var tokenService =
                        (ITokenService)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));
                tokenService.SetTokenStatusCodeForUsersByUserName(new List<string>() { originalSessionEmployeeId.ToString().ToLower() }, CustomHttpStatusCodes.UserMenuReLogin);
            }
            base.OnActionExecuting(actionContext);
        }
    }
}

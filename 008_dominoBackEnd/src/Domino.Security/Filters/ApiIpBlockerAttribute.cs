/*
 * Rejects Web API requests whose client IP falls inside any stored blocked range when IP blocking
 * is switched on in SystemConfigs. The ranges are read on each request from the cacheable file
 * storage as IpModel records, each giving a first and last host address.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;
using Domino.DomainClasses;
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;

namespace Domino.Security.Filters
{
    public class ApiIpBlockerAttribute: ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {

            // With blocking disabled, no storage is read and every request passes.
            if (!SystemConfigs.EnableIpBlock)
            {
                return;
            }

            var ip = actionContext.GetClientIp();

            var validator = (ICacheableFileStorage)GlobalConfiguration.Configuration.DependencyResolver
                .GetService(typeof(ICacheableFileStorage));
            var ipRange = validator.FindAll<IpModel>("ipmodel", string.Empty);

            // A null range list blocks nobody; the first matching range sets 403 Forbidden, which
            // stops the action, and the loop ends there.
            if (ipRange != null)
            {
                foreach (var range in ipRange)
                {
                    if (IpHelper.IsIpInRange(ip, range.FirstHostIp, range.LastHostIp))
                    {
                        actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
                        base.OnActionExecuting(actionContext);
                        return;
                    }
                }
            }
            base.OnActionExecuting(actionContext);
        }        
    }
}

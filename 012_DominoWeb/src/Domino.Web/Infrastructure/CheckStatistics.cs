/*
 * Web API action filter that refuses actions with LimitedCpuOrMemory while SystemStatistics
 * reports CPU above 75 or memory above 90.
 */
namespace Domino.Web.Filters
{
    using System.Net;
    using System.Net.Http;
    using Domino.CommonResource.Enums;
    using Domino.Utility.Extensions;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using Utility.Helper;

    public class CheckStatistics : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // The check and the base call both run inside ExecuteHandler.TryExecute.
            ExecuteHandler.TryExecute(() =>
            {
                // Memory is read only when CPU is at most 75; a reading of exactly 75 or 90
                // passes.
                if (SystemStatistics.CpuUsage() > 75 || SystemStatistics.MemoryUsage() > 90)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.LimitedCpuOrMemory);
                }

                CallBaseOnActionExecuting(actionContext);

            });
        }

        private void CallBaseOnActionExecuting(HttpActionContext actionContext)
        {
            base.OnActionExecuting(actionContext);
        }
    }
}

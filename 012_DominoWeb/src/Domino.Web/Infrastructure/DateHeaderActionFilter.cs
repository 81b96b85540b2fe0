/*
 * Web API action filter, registered globally, that stamps each response with a ServerDate header.
 */
using System;
using System.Web.Http.Filters;

namespace Domino.Web.Filters
{
    public class DateHeaderActionFilter : ActionFilterAttribute
    {
	    public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
            // Local server date in the current culture's short format.
            if(actionExecutedContext.ActionContext.Response != null)
	            actionExecutedContext.ActionContext.Response.Headers.Add("ServerDate", DateTime.Now.ToShortDateString());
        }
    }
}

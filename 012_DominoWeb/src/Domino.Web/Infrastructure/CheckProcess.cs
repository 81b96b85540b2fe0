/*
 * Web API action filter that runs after an action for a caller with a valid token. It adds a
 * "Process" response header saying whether that user has a process in progress.
 */
namespace Domino.Web.Filters
{
    using Domino.ServiceLayer.Process;
    using System;
    using System.Web.Http.Filters;
    using Utility.Extensions;
    using Security.Utility;

    /// <inheritdoc />
    public class CheckProcess : ActionFilterAttribute
    {
        /// <inheritdoc />
        public override void OnActionExecuted(HttpActionExecutedContext actionContext)
        {
            try
            {
                var authType = actionContext.GetAuthorizationType();
                if (authType == CommonResource.Enums.AuthorizationType.None)
                {
                    base.OnActionExecuted(actionContext);
                    return;
                }

                var token = actionContext.ReadTokenValue(authType);
                if (!TokenProvider.IsAuthorizationToken(token, authType))
                {
                    base.OnActionExecuted(actionContext);
                    return;
                }

                // Bool formatting gives "True" or "False"; no header is added when the action
                // produced no response, such as after an exception.
                bool hasRuningProcess = ProcessInfoProvider.HaveProgressingProcess(TokenProvider.GetUserInfo(token, authType).UserId);
                if (actionContext.Response != null)
                    actionContext.Response.Headers.Add("Process", $"{hasRuningProcess}");

                base.OnActionExecuted(actionContext);
            }
            catch (Exception ex)
            {
                // Errors are written to the console and rethrown, so they still fail the request.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}

/*
 * Web API action filter that rejects requests while a consolidation process is running for the
 * caller's period. Only main-company users with a current period are checked. A controller list
 * narrows the check to actions whose "model" argument names one of those controllers. A hit sets
 * the PeriodConsolidation status, and a request with no authorization scheme gets InvalidAft.
 */
namespace Domino.Web.Filters
{
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using CommonResource.Enums;
    using Security.Utility;
    using ServiceLayer.Process;
    using Utility.Extensions;
    using ViewModels.Contracts;

    /// <inheritdoc />
    public class CheckConsolidationProcessAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// Null with the parameterless constructor; then every request of a qualifying user is
        /// checked.
        /// </summary>
        private readonly ControllerName[] _controllersToCheck;

        public CheckConsolidationProcessAttribute() { }

        public CheckConsolidationProcessAttribute(params ControllerName[] controllersToCheck) { _controllersToCheck = controllersToCheck; }

        /// <inheritdoc />
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var authType = actionContext.GetAuthorizationType();
            if (authType == AuthorizationType.None)
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                base.OnActionExecuting(actionContext);
                return;
            }

            var token = actionContext.ReadTokenValue(authType);
            // An invalid token yields null user data, which lets the request through.
            var currentUserData = TokenProvider.IsAuthorizationToken(token, authType)
                ? TokenProvider.ReadTokenAsMiniTokenData(token, authType)
                : null;

            if (currentUserData != null && currentUserData.Company.CompanyType == CompanyType.MainCompany && currentUserData.Period != null)
            {

                // An explicitly empty list behaves like no list: Any() is false, so the else
                // branch checks unconditionally.
                if (_controllersToCheck != null && _controllersToCheck.Any())
                {
                    // A model that is missing, null or not an IControllerNameHolder skips the
                    // check entirely, even when a list is set.
                    if (actionContext.ActionArguments.ContainsKey("model") && actionContext.ActionArguments["model"] != null && actionContext.ActionArguments["model"] is IControllerNameHolder)
                    {
                        var controllerName = (actionContext.ActionArguments["model"] as IControllerNameHolder).ControllerName;
                        if (_controllersToCheck.Contains(controllerName) && ProcessInfoProvider.HaveConsolidationProcess(currentUserData.Period.Id))
                        {
                            actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.PeriodConsolidation);
                        }
                    }
                }
                else if (ProcessInfoProvider.HaveConsolidationProcess(currentUserData.Period.Id))
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.PeriodConsolidation);
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}

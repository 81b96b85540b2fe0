/*
 * Web API action filter that blocks actions against a period the caller may not use. It first
 * decides whether the controller is covered, using the model argument's ControllerName or else the
 * routed controller name. It then reads the caller's period from the token. The answer is
 * InvalidAft when there is no scheme, token data or period, PeriodClosed when the period is
 * closed, and PeriodNotAvaliable when it is deleted.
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
    using Utility.Extensions;
    using ViewModels;
    using ViewModels.Contracts;

    /// <inheritdoc />
    public class CheckPeriodAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// True for the parameterless constructor or an empty list; every action is then checked.
        /// </summary>
        private readonly bool _checkForAll;
        private readonly ControllerName[] _controllersToCheck;

        public CheckPeriodAttribute()
        {
            _checkForAll = true;
        }
        
        public CheckPeriodAttribute(params ControllerName[] controllersToCheck)
        {
            _controllersToCheck = controllersToCheck;
            _checkForAll = controllersToCheck.Length == 0;
        }

        /// <inheritdoc />
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // _checkForAll short-circuits first, so the null list of the parameterless case is
            // never read.
            if (_checkForAll || _controllersToCheck.Contains(GetControllerName(actionContext)))
            {
                var authType = actionContext.GetAuthorizationType();
                if (authType == AuthorizationType.None)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                    base.OnActionExecuting(actionContext);
                    return;
                }

                var token = actionContext.ReadTokenValue(authType);
                MiniTokenData currentUserData = TokenProvider.IsAuthorizationToken(token, authType)
                    ? TokenProvider.ReadTokenAsMiniTokenData(token, authType)
                    : null;

                // Conditions are tested in order, so a period that is both closed and deleted
                // yields PeriodClosed.
                if (currentUserData == null || currentUserData.Period == null)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InvalidAft);
                }

                else if (currentUserData.Period.Closed)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.PeriodClosed);
                }
                else if (currentUserData.Period.StateType == StateType.Deleted)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.PeriodNotAvaliable);
                }
            }

            // The base call runs even after a rejection; the response already set still stops the
            // action.
            base.OnActionExecuting(actionContext);
        }


        private ControllerName GetControllerName(HttpActionContext actionContext)
        {
            ControllerName controllerName;
            // A model whose ControllerName is None falls back to the controller the request was
            // routed to.
            if (actionContext.ActionArguments.ContainsKey("model") && actionContext.ActionArguments["model"] is IControllerNameHolder)
            {
                IControllerNameHolder model = actionContext.ActionArguments["model"] as IControllerNameHolder;
                controllerName = model == null || model.ControllerName == ControllerName.None
                    ? ReadControllerNameFromContext(actionContext)
                    : model.ControllerName;
            }
            else
            {
                controllerName = ReadControllerNameFromContext(actionContext);
            }

            return controllerName;
        }

        private ControllerName ReadControllerNameFromContext(HttpActionContext actionContext)
        {
            // Descriptor names lack the Controller suffix, e.g. PeriodController gives "Period";
            // the string goes through ParseEnum with ControllerName.None as the fallback argument.
            return actionContext.ControllerContext.ControllerDescriptor.ControllerName.ParseEnum(ControllerName.None);
        }
    }
}

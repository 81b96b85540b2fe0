/*
 * Asynchronous Web API action filter that writes a user-activity record to the "AdLg" store for
 * the two report actions on the Endpoint controller, each gated by its own SystemConfigs switch.
 * It decodes the caller's token and builds a LoggerViewModel with controller and action first. It
 * reads URL, IP, response info and form data only once the pair qualifies. System administrators
 * are not skipped here.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using Domino.ActionLogger.Utility;
using Domino.CommonResource.Enums;
using Domino.FileStorage.Storage;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ActionLogger.Filter
{
    public class EndpointLoggerAttribute : ActionFilterAttribute
    {
        private readonly ControllerName _controllerNameToLog = ControllerName.Endpoint;
        /// <summary>
        /// The switch values are copied when the attribute instance is built, so a later change to
        /// SystemConfigs does not affect an existing instance.
        /// </summary>
        private readonly Dictionary<ActionName, bool> _actionsToLog = new Dictionary<ActionName, bool>
        {
            {ActionName.GetExceptionAndCapacityReport,SystemConfigs.ShouldCheckLogCapacity},
            {ActionName.GetApiReport,SystemConfigs.ShouldCheckLogException},
        };

        public override async Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            var authorizationType = actionExecutedContext.GetAuthorizationType();
            if (authorizationType == AuthorizationType.Empty)
            {
                base.OnActionExecuted(actionExecutedContext);
                return;
            }
            var tokenValue = actionExecutedContext.ReadTokenValue(authorizationType);
            CurrentData currentData = TokenProvider.ReadTokenAsCurrentData(tokenValue,authorizationType);
            // A token that yields no current data means nothing is logged.
            if(currentData!=null)
            {
                var applicationData = new LoggerViewModel
                {
                    CurrentUserData = currentData,
                    ActionName = actionExecutedContext.GetActionName(),
                    ActionMethod = actionExecutedContext.GetActionMethod(),
                    ControllerName = actionExecutedContext.ReadControllerName()
                };

                if (ShouldLog(applicationData.ControllerName, applicationData.ActionName))
                {
                    applicationData.UserId = currentData.UserId;
                    applicationData.Url = actionExecutedContext.GetRequestUrl();
                    applicationData.NetworkIp = actionExecutedContext.GetClientIp();
                    applicationData.ActionResponseInfo = await actionExecutedContext.GetActionResponseInfo();
                    applicationData.FromData = actionExecutedContext.GetFormData();
                    var userActivity = applicationData.GetUserActivity();
                    // The storage write is wrapped in ExecuteHandler.TryExecute and is stored
                    // without the month partition that the account logs use.
                    ExecuteHandler.TryExecute(() =>
                    {
                        var fileStorage = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISimpleFileStorage)) as ISimpleFileStorage;
                        fileStorage.AddOrUpdate("AdLg", userActivity);
                    });
                }
            }
            base.OnActionExecuted(actionExecutedContext);
        }

        private bool ShouldLog(ControllerName controllerName, ActionName actionName)
        {
            // All three conditions must hold: the Endpoint controller, an action present in the
            // table, and its switch set to true; an absent action short-circuits before the
            // indexer is reached.
            return controllerName == _controllerNameToLog
                   && _actionsToLog.ContainsKey(actionName) && _actionsToLog[actionName];
        }
    }
}

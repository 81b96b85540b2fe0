/*
 * Web API action filter that, after each authenticated call by a caller who is not a system admin,
 * builds one LoggerViewModel from the executed context and writes records derived from it through
 * ISimpleFileStorage, which it gets from the global dependency resolver. A user-activity record
 * goes to "Uact" unless its action is excluded. An account-history record goes to "Ach" only for
 * controller/action pairs in the account-history table, and only as the SystemConfigs flags allow.
 * Some status codes add further "Ach" records, and failed writes land in a single "AdMsg" entry.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using Domino.ActionLogger.Utility;
using Domino.CommonResource.Enums;
using Domino.FileStorage.Storage;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ActionLogger.Filter
{
    public class ApiLoggerAttribute: ActionFilterAttribute
    {
        /// <summary>
        /// Keys are controllers and values are the only actions on that controller whose calls also
        /// produce an account-history record; a pair missing from here never does, whatever the
        /// flags say.
        /// </summary>
        private readonly Dictionary<ControllerName,List<ActionName>> _actionsToLogAccountHistory = new Dictionary<ControllerName, List<ActionName>>
        {
            {ControllerName.UserManagement, new List<ActionName>() { ActionName.ListOfCultures }},
            {ControllerName.CompanyNodeManagement, new List<ActionName>() {ActionName.GetCompanyNodes,ActionName.GetUnderlyingEmployees,ActionName.GetManager,ActionName.GetManagerForCurrentNode,ActionName.GetRecursiveManager,ActionName.GetRecursiveEmployees,ActionName.GetNodeManagers, ActionName.ListOfCultures}},
            {ControllerName.CompanyCultureManagement,new List<ActionName>() {ActionName.Login}},
        };
        /// <summary>
        /// Actions listed here skip the "Uact" record but can still reach account history, as Login
        /// does under CompanyCultureManagement.
        /// </summary>
        private readonly List<ActionName> _actionsToNotLogAsUserActivity = new List<ActionName>
            { ActionName.Login,ActionName.GetApiReport,ActionName.GetExceptionAndCapacityReport};
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            
            // Requests with no recognised authorization scheme pass through unlogged; the token is
            // read only once a scheme is known.
            var authorizationType = actionExecutedContext.GetAuthorizationType();
            if (authorizationType == AuthorizationType.Empty)
            {
                base.OnActionExecuted(actionExecutedContext);
                return;
            }
            var currentData=TokenProvider.ReadTokenAsCurrentData(actionExecutedContext.ReadTokenValue(authorizationType),authorizationType);
            // System administrators are never logged by this filter.
            if (currentData.IsSystemAdmin())
            {
                base.OnActionExecuted(actionExecutedContext);
                return;
            }
            var logInformation=new LoggerViewModel
            {
                ActionName = actionExecutedContext.GetActionName(),
                ActionMethod = actionExecutedContext.GetActionMethod(),
                CurrentUserData = currentData,
            };
            // Calls that map to no known action stop here, before form data, response info, IP and
            // URL are read.
            if (logInformation.ActionName == ActionName.Empty)
            {
                base.OnActionExecuted(actionExecutedContext);
                return;
            }
            logInformation.ControllerName = actionExecutedContext.ReadControllerName();
            logInformation.FromData = actionExecutedContext.GetFormData();
            // The response reader is asynchronous while this override is synchronous, so the
            // reader runs on the thread pool and the filter blocks until it finishes.
            logInformation.ActionResponseInfo = Task.Run(() => actionExecutedContext.GetActionResponseInfo()).GetAwaiter().GetResult();
            logInformation.NetworkIp = actionExecutedContext.GetClientIp();
            logInformation.Url = actionExecutedContext.GetRequestUrl();
            logInformation.UserId = currentData?.UserId;
            // The user-activity record is built even when it is not written, because its status
            // code decides the secondary log below.
            var userActivity = logInformation.GetUserActivity();
            if (ShouldLogUserActivity(logInformation.ActionName))
            {
                Log(userActivity, "Uact");
            }
            if (ShouldLogAccountHistory(logInformation.ControllerName,logInformation.ActionName))
            {
                var userId = actionExecutedContext.GetUserId(logInformation.ControllerName, logInformation.ActionName);
                // An id obtained from the request for this controller and action takes precedence;
                // otherwise the caller's own account id is used.
                logInformation.AccountId = !string.IsNullOrEmpty(userId) ? userId : currentData?.AccountId;
                var accountHistoryLog = logInformation.GetAccountHistory();
                Log(accountHistoryLog, "Ach");
                // Reuses and mutates the record just written, so a 562 response yields two "Ach"
                // entries: first the original action, then InvalidToken.
                if (ShouldLogInvalidToken(accountHistoryLog.StatusCode))
                {
                    accountHistoryLog.ActionName = ActionName.InvalidToken;
                    Log(accountHistoryLog, "Ach");
                }
            }

            // Keyed on the user-activity status, and runs even when the account-history branch
            // above was skipped.
            if (ShouldRegisterSecondaryLog(userActivity.StatusCode))
            {
                RegisterSecondaryLog(logInformation);
            }
          
            base.OnActionExecuted(actionExecutedContext);
        }
        private bool ShouldLogInvalidToken(int statusCode)
        {
            return statusCode == 550 || statusCode == 562;
        }
        /// <summary>
        /// Each write is filed under the given name and partitioned by the string
        /// ToPersianYearAndMonthString returns for the current time; any exception from resolving
        /// or writing goes to RegisterLogException instead of failing the request.
        /// </summary>
        private void Log<T>(T model, string fileName) where T : class
        {
            try
            {
                var fileStorage = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISimpleFileStorage)) as ISimpleFileStorage;
                fileStorage.AddOrUpdate(fileName, model, System.DateTime.Now.ToPersianYearAndMonthString());
            }
            catch (System.Exception exception)
            {
                RegisterLogException(exception);
            }
        }
        private void RegisterLogException(System.Exception exception)
        {
            var fileStorage = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISimpleFileStorage)) as ISimpleFileStorage;
            // Only one error record exists: it is found by id 1 or created, and each new failure
            // overwrites the previous type, time, message and stack trace.
            var absolutePathLog = fileStorage.Find<AdministrativeLogModel>("AdMsg", 1) ?? new AdministrativeLogModel
            {
                Id = 1
            };
            absolutePathLog.LogExceptionType = exception.GetExceptionType();
            absolutePathLog.LogExceptionDateTime = System.DateTime.Now;
            absolutePathLog.LogExceptionMessage = exception.Message;
            absolutePathLog.LogExceptionStackTrace = exception.StackTrace;
            fileStorage.AddOrUpdate("AdMsg", absolutePathLog);
        }
        private bool ShouldLog(Dictionary<ControllerName, List<ActionName>> actionList, ControllerName controllerName, ActionName actionName)
        {
            return actionList.ContainsKey(controllerName) && actionList[controllerName].Contains(actionName);
        }

        private bool ShouldLogUserActivity(ActionName actionName)
        {
           return !_actionsToNotLogAsUserActivity.Contains(actionName);
        }
        private bool ShouldLogAccountHistory(ControllerName controllerName, ActionName actionName)
        {
            if (!ShouldLog(_actionsToLogAccountHistory,controllerName,actionName))
            {
                return false;
            }

            if (Domino.Utility.Helper.SystemConfigs.IgnoreAccountLog)
            {
                return false;
            }
            // Once past the table and the IgnoreAccountLog switch, non-Login actions always pass
            // and Login passes only when IgnoreLoginLog is false; for example,
            // CompanyCultureManagement/Login with IgnoreLoginLog set returns false.
            return (!Domino.Utility.Helper.SystemConfigs.IgnoreLoginLog && actionName == ActionName.Login) || actionName != ActionName.Login;
        }
        private bool ShouldRegisterSecondaryLog(int statusCode)
        {
            return statusCode == 574 ||
                statusCode == 550;
        }
        private void RegisterSecondaryLog(LoggerViewModel firstLog)
        {
            // The second record is a synthetic successful Login POST with status 200, attributed
            // to the caller's account id for both UserId and AccountId.
            var secondLog = new AccountHistory
            {
                UserId = firstLog.CurrentUserData.AccountId,
                AccountId = firstLog.CurrentUserData.AccountId,
                ActionName = ActionName.Login,
                ControllerName = firstLog.ControllerName,
                NetworkIp= firstLog.NetworkIp,
                Date = System.DateTime.Now,
                MethodType = ActionMethod.Post,
                ResultState = ActionResultState.Success,
                StatusCode=(int)HttpStatusCode.OK,
            };
            Log(secondLog,"Ach");
        }
    }
}

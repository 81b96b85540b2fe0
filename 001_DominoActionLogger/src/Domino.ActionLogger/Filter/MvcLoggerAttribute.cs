/*
 * MVC action filter that records account-history entries for SystemLogin and ChangePassword, only
 * while neither IgnoreAccountLog nor IgnoreLoginLog is set. Form data is captured before the
 * action runs and stashed in HttpContext.Items under the filter's full type name, because the
 * after-action step needs it to find the user name and fill the record. After execution it writes
 * one "Ach" record through ISimpleFileStorage and, for some status codes, a synthetic follow-up
 * record.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Mvc;
using Domino.ActionLogger.Utility;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Elmah;


namespace Domino.ActionLogger.Filter
{
    public class MvcLoggerAttribute : ActionFilterAttribute
    {
        private readonly List<ActionName> _actionsToLog = new List<ActionName>
        {
             ActionName.SystemLogin, ActionName.ChangePassword
        };
        Dictionary<string, string> _actionArguments = new Dictionary<string, string>();
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (SystemConfigs.IgnoreAccountLog == false && SystemConfigs.IgnoreLoginLog == false)
            {
                var actionName = filterContext.GetActionName();
                if (_actionsToLog.Contains(actionName))
                {
                    // Stored before the action runs so the posted values are available to
                    // OnActionExecuted, which reads them back from the same key.
                    filterContext.HttpContext.Items[typeof(MvcLoggerAttribute).FullName] = filterContext.GetFormData();
                }
            }
            base.OnActionExecuting(filterContext);
        }
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            var userName = "";
            // With nothing stashed, an empty dictionary leaves userName null, and the
            // null-conditional check below then treats the caller as not a system admin.
            var actionArguments = filterContext.HttpContext.Items[typeof(MvcLoggerAttribute).FullName] as Dictionary<string, string> ?? new Dictionary<string, string>();
            actionArguments.TryGetValue(ReportColumnFaNames.UserName, out userName);
            if (SystemConfigs.IgnoreAccountLog == false && SystemConfigs.IgnoreLoginLog == false && userName?.IsSystemAdmin() != true)
            {
                var actionName = filterContext.GetActionName();
                if (_actionsToLog.Contains(actionName))
                {
                    // The response status decides both the account id taken from the context and
                    // whether a secondary record follows.
                    ActionResponseInfoModel actionResponseInfo = filterContext.GetActionResponseStatus();
                    var firstLog = new LoggerViewModel
                    {
                        ActionName = filterContext.GetActionName(),
                        ActionMethod = filterContext.GetActionMethod(),
                        ControllerName = filterContext.ReadControllerNameFromContext(),
                        FromData = actionArguments,
                        ActionResponseInfo = actionResponseInfo,
                        NetworkIp = filterContext.GetClientIp(),
                        AccountId = filterContext.GetAccountId(actionResponseInfo.ActionResultState)
                    };
                    // UserId mirrors AccountId; no token is read in this filter.
                    firstLog.UserId = firstLog.AccountId;
                    var firstLogAccountHistory = firstLog.GetAccountHistory();
                    Log(firstLogAccountHistory, "Ach");
                    if (ShouldRegisterSecondaryLog(firstLog))
                    {
                        RegisterSecondaryLog(firstLog);
                    }
                }
            }
            base.OnActionExecuted(filterContext);
        }

        /// <summary>
        /// Same partitioned write as the API filter: failures are routed to RegisterLogException
        /// rather than thrown out of the filter.
        /// </summary>
        private void Log<T>(T model, string fileName) where T : class
        {
            try
            {
                var fileStorage = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISimpleFileStorage)) as ISimpleFileStorage;
                fileStorage.AddOrUpdate(fileName, model, DateTime.Now.ToPersianYearAndMonthString());
            }
            catch (Exception exception)
            {
                RegisterLogException(exception);
            }
        }
        /// <summary>
        /// Keeps the same single "AdMsg" record with id 1, overwritten on each failure; if that
        /// write also throws, the exception is raised through ELMAH's ErrorSignal for the current
        /// context.
        /// </summary>
        private void RegisterLogException(Exception exception)
        {
            try
            {
                var fileStorage = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISimpleFileStorage)) as ISimpleFileStorage;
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
            catch (Exception ex)
            {
                ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }

        private bool ShouldRegisterSecondaryLog(LoggerViewModel firstLog)
        {
            // Status 557 adds a record only when an account id was resolved; 574 always does.
            return (firstLog.ActionResponseInfo.StatusCode == 557 && !string.IsNullOrWhiteSpace(firstLog.AccountId)) ||
                firstLog.ActionResponseInfo.StatusCode == 574;
        }
        private void RegisterSecondaryLog(LoggerViewModel firstLog)
        {
            // 557 becomes BlockAccount, and the only other qualifying code, 574, becomes Login.
            var actionName = firstLog.ActionResponseInfo.StatusCode == 557 ? ActionName.BlockAccount : ActionName.Login;
           // The follow-up copies controller, form data, IP and account from the first log but
           // forces a successful POST with status 200.
           var secondLog = new LoggerViewModel
            {
                ActionName = actionName,
                ActionMethod = ActionMethod.Post,
                ControllerName = firstLog.ControllerName,
                FromData = firstLog.FromData,
                ActionResponseInfo = new ActionResponseInfoModel
                {
                    ActionResultState= ActionResultState.Success,
                    StatusCode=200
                },
                NetworkIp = firstLog.NetworkIp,
                AccountId =firstLog.AccountId,
            }.GetAccountHistory();
            Log(secondLog, "Ach");
        }
    }
}

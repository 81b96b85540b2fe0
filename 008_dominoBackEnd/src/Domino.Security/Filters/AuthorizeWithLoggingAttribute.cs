/*
 * Abstract base for authorization filters that adds logging helpers on top of the Web API
 * AuthorizeAttribute. FillLoggerViewModel gathers request, response and token details into a
 * LoggerViewModel. RegisterSecondaryLog turns that model into an AccountHistory entry and writes
 * it through Log, which stores records in the simple file storage. If a write fails,
 * RegisterLogException records the exception in one fixed administrative record instead of
 * throwing.
 */
using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.FileStorage.Storage;
using Domino.Security.Utility;
using Domino.ViewModels;
using System.Net;
using Domino.Utility.Helper;

namespace Domino.Security.Filters
{
    public abstract class AuthorizeWithLoggingAttribute : AuthorizeAttribute
    {
        /// <summary>
        /// Returns null when GetActionResponseInfo yields nothing, before the token is read at all.
        /// </summary>
        protected virtual LoggerViewModel FillLoggerViewModel(HttpActionContext actionContext, string token,AuthorizationType authorizationType)
        {
            var httpStatusCode = actionContext.GetActionResponseInfo();
            if (httpStatusCode == null)
            {
                return null;
            }

            var currentData = TokenProvider.ReadTokenAsCurrentData(token, authorizationType);

            var loggerViewModel = new LoggerViewModel()
            {
                ActionName = actionContext.GetActionNameEnum(),
                ActionMethod = actionContext.GetActionMethod(),
                CurrentUserData = currentData,
            };

            // Search entries keep only the action name, method and user data; every other action
            // also gets the controller, status code, result state, client IP, URL and user id.
            if (loggerViewModel.ActionName != ActionName.Search)
            {
                loggerViewModel.ControllerName = actionContext.ReadControllerName();
                loggerViewModel.ActionResponseInfo = new ActionResponseInfoModel
                {
                    StatusCode = httpStatusCode.Item1,
                    ActionResultState = httpStatusCode.Item2
                };
                loggerViewModel.NetworkIp = actionContext.GetClientIp();
                loggerViewModel.Url = actionContext.GetRequestUrl();
                // UserId stays null when the token yields no user data.
                loggerViewModel.UserId = currentData?.UserId;
            }
            
            return loggerViewModel;
        }

        /// <summary>
        /// Writes the model under the given file name, passing the current date's string from
        /// ToPersianYearAndMonthString as the third storage argument; no exception escapes, because
        /// each one goes to RegisterLogException.
        /// </summary>
        protected virtual void Log<T>(T model, string fileName) where T : class
        {
            try
            {
                var validator = (ISimpleFileStorage)GlobalConfiguration.Configuration.DependencyResolver
                    .GetService(typeof(ISimpleFileStorage));

                validator.AddOrUpdate(fileName, model, DateTime.Now.ToPersianYearAndMonthString());
            }
            catch (Exception exception)
            {
                RegisterLogException(exception);
            }
        }
        protected virtual void RegisterLogException(Exception exception)
        {
            var exceptionHandler = (ISimpleFileStorage)GlobalConfiguration.Configuration.DependencyResolver
                    .GetService(typeof(ISimpleFileStorage));

            // A single record with Id 1 under "AdMsg" is reused, and created on first use, so each
            // logged exception overwrites the type, time, message and stack trace of the previous
            // one.
            var administrativeLog = 
                exceptionHandler.Find<AdministrativeLogModel>("AdMsg", 1, string.Empty) 
                ?? new AdministrativeLogModel {Id = 1};

            administrativeLog.LogExceptionType = exception.GetExceptionType();
            administrativeLog.LogExceptionDateTime = DateTime.Now;
            administrativeLog.LogExceptionMessage = exception.Message;
            administrativeLog.LogExceptionStackTrace = exception.StackTrace;
            
            exceptionHandler.AddOrUpdate("AdMsg", administrativeLog, string.Empty);
        }
        
        /// <summary>
        /// True only for the custom IpError and Unauthorized codes.
        /// </summary>
        protected virtual bool ShouldRegisterSecondaryLog(int statusCode)
        {
            return statusCode == (int) CustomHttpStatusCodes.IpError || statusCode == (int) CustomHttpStatusCodes.Unauthorized;
        }

        /// <summary>
        /// Expects firstLog.CurrentUserData to be set, since its AccountId fills both UserId and
        /// AccountId.
        /// </summary>
        protected virtual void RegisterSecondaryLog(LoggerViewModel firstLog)
        {

            // The history row is a fixed SessionInvalidation record: POST, successful, status 200,
            // with only the controller, IP and account taken from the first log.
            var extraAccountHistoryData = new AccountHistory
            {
                UserId = firstLog.CurrentUserData.AccountId,
                AccountId = firstLog.CurrentUserData.AccountId,
                ActionName = ActionName.SessionInvalidation,
                ControllerName = firstLog.ControllerName,
                NetworkIp = firstLog.NetworkIp,
                Date = DateTime.Now,
                MethodType = ActionMethod.Post,
                ResultState = ActionResultState.Successful,
                StatusCode = (int)HttpStatusCode.OK
            };

            Log(extraAccountHistoryData, "Ach");
        }
    }
}

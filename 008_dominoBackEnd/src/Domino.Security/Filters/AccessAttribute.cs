/*
 * Guards Web API actions by checking the caller's token against the token service and turning a
 * stored per-token status into an HTTP response. OnAuthorization chooses the path by authorization
 * type: some types fall back to the framework's AuthorizeAttribute check, and the rest go through
 * CheckAccess. CheckAccess reads and cleans the token and looks up the user. It then either lets
 * the request through, answers with the custom Unauthorized code, or answers with the stored
 * status code. Two controller lists let the AccessError and DataError statuses pass for selected
 * controllers.
 */
using Domino.CommonResource.Enums;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;

namespace Domino.Security.Filters
{
    public class AccessAttribute :AuthorizeWithLoggingAttribute
    {

        /// <summary>
        /// Controllers that still run when the token's stored status is AccessError; for any other
        /// controller that status becomes the response.
        /// </summary>
        private readonly List<ControllerName> _accessErrors = new List<ControllerName>
        {
            ControllerName.ContentController,
            ControllerName.CategoryController,
            ControllerName.AccountController,
            ControllerName.AccountGroupController,
            ControllerName.AccountRelationController,
            ControllerName.SubjectController,
            ControllerName.FileUploaderController,
            ControllerName.SearchController,
            ControllerName.NotificationController,
            ControllerName.HistoryController,
            ControllerName.FilterController
        };

        /// <summary>
        /// Controllers that still run when the stored status is DataError; it holds every
        /// controller in the access list plus the condition-description, question, question-option
        /// and top-question controllers.
        /// </summary>
        private readonly List<ControllerName> _dataErrors = new List<ControllerName>
        {
            ControllerName.ContentController,
            ControllerName.CategoryController,
            ControllerName.AccountController,
            ControllerName.AccountGroupController,
            ControllerName.AccountRelationController,
            ControllerName.SubjectController,
            ControllerName.ConditionDescriptionController,
            ControllerName.FileUploaderController,
            ControllerName.QuestionController,
            ControllerName.QuestionOptionController,
            ControllerName.TopQuestionController,
            ControllerName.SearchController,
            ControllerName.NotificationController,
            ControllerName.HistoryController,
            ControllerName.FilterController
        };

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            try
            {
                // The service is resolved from the global resolver on every request and is only
                // used by CheckAccess.
                var tokenService = (ITokenService) GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));
                var authorizationType = actionContext.GetAuthorizationType();

                // These three types skip the token-service check and rely only on the framework's
                // AuthorizeAttribute rules for the request principal.
                if (authorizationType == AuthorizationType.None 
                    || authorizationType == AuthorizationType.ExportExcel 
                    || authorizationType == AuthorizationType.Custom)
                {
                    base.OnAuthorization(actionContext);
                    return;
                }

                CheckAccess(actionContext, tokenService, authorizationType);
            }

            catch (Exception exception)
            {
                // The exception is written to the console and rethrown unchanged, so the pipeline
                // still sees the failure.
                Console.WriteLine(exception);
                throw;
            }
        }
        /// <summary>
        /// Leaving actionContext.Response null lets the action run; setting it stops the request.
        /// The token service is keyed by user name for HasToken but by user id when the status is
        /// unset.
        /// </summary>
        private void CheckAccess(HttpActionContext actionContext, ITokenService tokenService, AuthorizationType authorizationType)
        {
            var token = actionContext.ReadTokenValue(authorizationType);
            // A value that is not a token of this authorization type gets the same framework check
            // as the skipped types rather than an immediate rejection.
            if (!TokenProvider.IsAuthorizationToken(token, authorizationType))
            {
                base.OnAuthorization(actionContext);
                return;
            }

            token = TokenProvider.CleanToken(token, authorizationType);

            var userInfo = TokenProvider.GetUserInfo(token, authorizationType);

            // With no token stored for this user name, the caller gets the custom Unauthorized
            // code and nothing is logged.
            if (!tokenService.HasToken(userInfo.UserName))
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.Unauthorized);
                return;
            }

            // A valid token passes with no further checks.
            if (tokenService.IsValidToken(userInfo.UserName, token, authorizationType))
            {
                return;
            }

            var statusCode = tokenService.GetTokenStatusCode(token, authorizationType);

            // An invalid token with no stored status gets Unauthorized, plus a SessionInvalidation
            // history entry from RegisterSecondaryLog unless the action is Search.
            if (statusCode == null)
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.Unauthorized);

                var fillLoggerViewModel = FillLoggerViewModel(actionContext, token, authorizationType);
                if (fillLoggerViewModel.ActionName != ActionName.Search)
                {
                    RegisterSecondaryLog(fillLoggerViewModel);
                }
                
                return;
            }


            // Example: stored status AccessError on ContentController returns here and the action
            // runs; the same status on QuestionController falls through and becomes the response.
            if (IsAccessError(statusCode.Value) && IsAccessController(actionContext))
            {
                return;
            }

            // DataError passes for QuestionController as well, because the data list is wider than
            // the access list.
            if (IsDataError(statusCode.Value) && IsDataController(actionContext))
            {
                return;
            }

            // Any remaining status is sent back as the response code, including AccessError or
            // DataError on a controller that is not listed.
            actionContext.Response = new HttpResponseMessage((HttpStatusCode)statusCode.Value);
            // After one ReLogin response, the token service is asked to unset the status for this
            // user's id.
            if (statusCode == CustomHttpStatusCodes.ReLogin)
            {
                tokenService.UnsetTokenStatusCodeForUsers(new List<string> { userInfo.UserId });
            }
        }

        private bool IsAccessError(CustomHttpStatusCodes statusCode)
        {
            return statusCode == CustomHttpStatusCodes.AccessError;
        }

        private bool IsDataError(CustomHttpStatusCodes statusCode)
        {
            return statusCode == CustomHttpStatusCodes.DataError;
        }


        private bool IsAccessController(HttpActionContext context)
        {
            var controllerName = context.ReadControllerNameFromContext();
            return _accessErrors.Contains(controllerName);
        }

        private bool IsDataController(HttpActionContext context)
        {
            var controllerName = context.ReadControllerNameFromContext();
            return _dataErrors.Contains(controllerName);
        }
    }
}

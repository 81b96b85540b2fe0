/*
 * Extensions on MVC action contexts that an action logger uses to classify the outcome of an
 * executed action, find the acting user's id and collect loggable values from the request model.
 * GetAccountId takes an ActionResultState, such as the one GetActionResponseStatus yields, because
 * it looks for the id in different places on success and on failure.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.Utility.CustomActionResults;
using Domino.Utility.Extensions;
using Domino.ViewModels;

namespace Domino.ActionLogger.Utility
{
    public static class ActionContextExtensions
    {
        public static ActionResponseInfoModel GetActionResponseStatus(this ActionExecutedContext context)
        {
            var responseInfo = new ActionResponseInfoModel();
            try
            {
                // A CustomHttpStatusCodeResult supplies its own status code and description, and
                // the description is kept as an error. Any other result falls back to the status
                // code on the HTTP response.
                switch (context.Result)
                {
                    case CustomHttpStatusCodeResult customResult:
                        responseInfo.StatusCode = customResult.StatusCode;
                        responseInfo.Errors.Add(customResult.StatusDescription);
                        break;
                    default:
                        responseInfo.StatusCode = context.HttpContext.Response.StatusCode;
                        break;
                }

                // Both 200 and 553 count as success; every other code, such as 404 or 500, is a
                // failure.
                responseInfo.ActionResultState =
                  responseInfo.StatusCode == 200 || responseInfo.StatusCode == 553
                        ? ActionResultState.Success
                        : ActionResultState.Failure;

                return responseInfo;
            }
            catch (Exception e)
            {
                // The exception is written to the console and then rethrown, so callers still see
                // it.
                Console.WriteLine(e);
                throw;
            }
        }

        public static string GetAccountId(this ActionExecutedContext context,
            ActionResultState state)
        {
            // When the request carries authorization, the id comes only from its token. An empty
            // id there gives null without the result being checked.
            var authorizationType = context.GetAuthorizationType();
            if (authorizationType!=AuthorizationType.None )
            {
                var id = TokenProvider
                    .ReadTokenAsCurrentData(context.ReadTokenValue(authorizationType), authorizationType).UserId;
                if (!string.IsNullOrEmpty(id))
                {
                    return id;
                }
            }
            else
            {
                // Without authorization, a successful call first looks for a TokenViewModel in the
                // JSON response body, while a failed one only checks a CustomHttpStatusCodeResult.
                if (state == ActionResultState.Success)
                {

                    var token= context.GetTokenFromResponse();
                    if (token != null && token.UserData != null)
                    {
                        return token.UserData.User.UserId;
                    }

                    if (context.Result is CustomHttpStatusCodeResult customResult)
                    {
                        return customResult.GetUserId;
                    }
  
                }
                else
                {
                    if (context.Result is CustomHttpStatusCodeResult customResult)
                    {
                        return customResult.GetUserId;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns null unless the result is a JsonNetResult whose body is a TokenViewModel.
        /// </summary>
        private static TokenViewModel GetTokenFromResponse(this ActionExecutedContext context)
        {
            if (context.Result is JsonNetResult jsonResult)
            {
                return jsonResult.ResponseBody as TokenViewModel;
            }

            return null;
        }
        public static Dictionary<string, string> GetFormData(this ActionExecutingContext actionExecutingContext)
        {
            return ActionLogHelper.GetFormData(actionExecutingContext.ReadModelFromRequestBody());
        }
    }
}

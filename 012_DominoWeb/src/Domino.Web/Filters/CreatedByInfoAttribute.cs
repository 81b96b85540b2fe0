/*
 * Web API action filter that, when the action argument bound as "model" implements ICreatedByInfo,
 * reads the caller's authorization token and writes its user id and company id into that model
 * before the action runs. A request with no recognizable authorization type gets a custom status
 * code and never reaches the action. A token that fails validation leaves the model unstamped but
 * still lets the action run.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Domino.Web.Filters
{
    /// <summary>
    /// stamps the creator info on input models which implement <see cref="ICreatedByInfo"/>.
    /// Sets the CreatedByUserId and CreatedByCategoryId properties from the request's authorization token.
    /// </summary>
    public class CreatedByInfoAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Only the argument bound under the exact name "model" is inspected, so actions whose
            // parameter has another name pass through untouched.
            if (actionContext.ActionArguments.ContainsKey("model") && actionContext.ActionArguments["model"] is ICreatedByInfo)
            {
                AuthorizationType authorizationType = actionContext.GetAuthorizationType();
                if (authorizationType == AuthorizationType.None)
                {
                    // Setting Response inside OnActionExecuting short-circuits Web API, so the
                    // action body never executes for this request.
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InsufficientInformations);
                    base.OnActionExecuting(actionContext);
                    return;
                }

                string tokenValue = actionContext.ReadTokenValue(authorizationType);

                if (!TokenProvider.IsAuthorizationToken(tokenValue, authorizationType))
                {
                   base.OnActionExecuting(actionContext);
                    return;
                }

                MiniTokenData token = TokenProvider.ReadTokenAsMiniTokenData(tokenValue, authorizationType);

                ICreatedByInfo entity = actionContext.ActionArguments["model"] as ICreatedByInfo;

                if (entity != null)
                {
                    // A token without user or company data stamps an empty user id or a zero
                    // category id instead of failing.
                    entity.CreatedByUserId = token.User?.UserId ?? string.Empty;
                    entity.CreatedByCategoryId = token.Company?.Id ?? 0;
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}

using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Domino.Web.Filters
{
    /// <summary>
    /// stamps the last edit info on input models which implement <see cref="ILastEditInfo"/>.
    /// Sets the LastEditTime and LastEditor properties whenever the input model is an instance of ILastEditInfo
    /// and the request carries a valid authorization token.
    /// </summary>
    public class LastEditInfoAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // As with CreatedByInfo, only an argument named "model" is stamped.
            if (actionContext.ActionArguments.ContainsKey("model") && actionContext.ActionArguments["model"] is ILastEditInfo)
            {
                AuthorizationType authorizationType = actionContext.GetAuthorizationType();
                if (authorizationType == AuthorizationType.None)
                {
                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.InsufficientInformations);
                    base.OnActionExecuting(actionContext);
                    return;
                }

                string tokenValue = actionContext.ReadTokenValue(authorizationType);
                // A token that is not an authorization token gives a null user. The action still
                // runs, but without stamping.
                ViewModels.MiniTokenUserInfo user = Security.Utility.TokenProvider.IsAuthorizationToken(tokenValue, authorizationType) ?
                    Security.Utility.TokenProvider.GetUserInfo(tokenValue, authorizationType) : null;

                ILastEditInfo entity = actionContext.ActionArguments["model"] as ILastEditInfo;

                if (user != null && entity != null)
                {
                    // This is local server time, not UTC.
                    entity.LastEditTime = DateTime.Now;
                    entity.LastEditor = user.UserId;
                }
            }
            base.OnActionExecuting(actionContext);
        }
    }
}

/*
 * Serves the action log listing and the current user's login history, reading the caller's company
 * and user from the session data provided by the base class.
 */
using System;
using System.Web.Http;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Security.Handler;
using AutoMapper;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    public class ActionLogController : ApiControllerBase
    {
        private readonly Lazy<IActionLogService> _actionLogService;

        public ActionLogController(Lazy<IActionLogService> actionLogService, Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _actionLogService = actionLogService;
        }

        [HttpGet, Route("api/actionlog/filterby")]
        [PermissionRequired]
        public IHttpActionResult FilterBy([FromUri]UserActionFilterModel model)
        {
            var lastUserInfoInSession = GetUserData();
            // A missing sort key and a session with no selected company both return the
            // insufficient-information response before any filtering.
            if (String.IsNullOrEmpty(model?.SortProperty) || lastUserInfoInSession.Company == null)
            {
                return ResponseMessage(Utility.Helper.CustomResponseMessages.InsufficientInformation());
            }

            // Company and permissions are taken from the session and overwrite anything bound from
            // the query string, so the filter is scoped to the caller's company and rights.
            model.CompanyId = lastUserInfoInSession.Company.Id;
            model.UserPermissions = _tokenHandler.Value.GetPermissionsByUser(lastUserInfoInSession.User.UserName);
            var result = _actionLogService.Value.FilterBy(model);
            return Ok(result);
        }

        [HttpGet, Route("api/actionlog/getloginhistory")]
        public IHttpActionResult GetLoginHistory()
        {
            var tokenData = GetUserData();
            // Only the current session user's history is returned, and no user id is read from the
            // request.
            var result = _actionLogService.Value.GetLoginHistory(tokenData.User.UserId);            
            return Ok(result);
        }
    }
}

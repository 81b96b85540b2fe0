/*
 * Lists the users currently online in the session's company by combining token data with the
 * action log. The token service supplies the users who hold tokens for the company, and the action
 * log service filters and pages them. The user service then fills in full names on the resulting
 * rows.
 */
using System;
using System.Linq;
using System.Web.Http;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Security.Handler;
using AutoMapper;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    public class OnlineUserController : ApiControllerBase
    {
        private readonly Lazy<IActionLogService> _actionLogService;
        readonly Lazy<IUserService> _userService;

        public OnlineUserController(Lazy<IActionLogService> actionLogService, Lazy<ITokenService> tokenHandler,
            Lazy<IUserService> userService, IMapper mapper)
             : base(tokenHandler, mapper)
        {
            _actionLogService = actionLogService;
            _userService = userService;
        }

        [HttpGet, Route("api/onlineuser/filterby")]
        [PermissionRequired]
        public IHttpActionResult FilterBy([FromUri]OnlineUserFilterModel model)
        {
            var lastUserInfoInSession = GetUserData();
            if (String.IsNullOrEmpty(model?.SortProperty) || lastUserInfoInSession.Company == null)
            {
                return ResponseMessage(Utility.Helper.CustomResponseMessages.InsufficientInformation());
            }

            model.CompanyId = lastUserInfoInSession.Company.Id;
            // Each existing token becomes a select item whose Text is the user id and whose Value
            // is the token's creation date. This gives the action log service the online users and
            // the time each token was issued.
            model.Users = _tokenHandler.Value.GetExistedTokens(model.CompanyId)
                .Select(a => new CommonSelectItem<DateTime>() { Text = a.UserId, Value = a.CreatedDate })
                .ToList();
            var result = _actionLogService.Value.FilterByOnlineUsers(model);
            // Names are filled in only after filtering, on the rows of the returned page, and each
            // row is cast to IUserNameInfo, so a row type that does not implement it throws
            // InvalidCastException.
            _userService.Value.SetUserCompleteName(result.List.Select(a => (IUserNameInfo)a).ToList());
            return Ok(result);
        }
    }
}

/*
 * Serves the Web API endpoints for user administration: filtering users and account history,
 * creating and updating users, unlocking accounts, resetting passwords, editing access rights and
 * the caller's own profile. Most actions first read the caller's session through the base class's
 * GetUserData, then copy company or user ids from it onto the incoming model. They then pass the
 * work to the user or action-log service and return its result through Ok. Validation errors come
 * back with status 200 inside a response model, while missing required input returns the
 * InsufficientInformation response message.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Collections.Generic;
using AutoMapper;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Filters;
using Domino.Security.Handler;
using Domino.Security.Filters;
using Domino.CommonResource.Enums;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These attributes apply to every action, on top of each action's own PermissionRequired,
    /// Route and verb attributes.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class UserController : ControllersBase.ApiControllerBase
    {
        /// <summary>
        /// Each service is a Lazy, so it is only resolved when an action first reads .Value and an
        /// action that never touches a service never builds it.
        /// </summary>
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<IActionLogService> _actionLogService;

        /// <summary>
        /// commonService, tokenHandler and mapper go to the base class, which is where the
        /// _tokenHandler field used in PostAccess comes from.
        /// </summary>
        public UserController(Lazy<IUserService> userService, Lazy<ICommonService> commonService, Lazy<IActionLogService> actionLogService, Lazy<ITokenService> tokenHandler, IMapper mapper) : base(commonService, tokenHandler, mapper)
        {
            _userService = userService;
            _actionLogService = actionLogService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/user/filterby")]
        public IHttpActionResult FilterBy([FromUri]UserFilterModel model)
        {
            var user = GetUserData();
            // A null model, an empty SortProperty or a session without a company stops the request
            // here, so the user.Company reads below never see a null company.
            if (string.IsNullOrEmpty(model?.SortProperty) || GetUserData().Company == null)
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());

            // The company id and type always come from the session, replacing any values the
            // client sent in the query string.
            model.ActiveCompanyId = user.Company.Id;
            model.ActiveCompanyType = user.Company.CompanyType;

            // Unlocking runs before the query so that the list returned already shows any accounts
            // that were unlocked.
            if (SystemConfigs.EnableAutoUserUnLock)
            {
                _userService.Value.AutoUnlock(model.ActiveCompanyId);
            }

            var list = _userService.Value.FilterBy(model);
            // Only the first value of the RAFT header is copied; when the header is absent, Aft is
            // left as the service set it.
            if (Request.Headers.Contains("RAFT"))
                list.Aft = Request.Headers.GetValues("RAFT").FirstOrDefault();

            return Ok(list);
        }

        [HttpGet]
        [Route("api/userContent/filterby")]
        public IHttpActionResult DataFilterBy([FromUri] AccountHistoryFilterModel model)
        {
            var user = GetUserData();
            if (string.IsNullOrEmpty(model?.SortProperty) || GetUserData().Company == null)
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            model.CompanyId = user.Company.Id;
            model.Users = _userService.Value.GetUsers<UserWithCompanyIdSelectItem>();
            // With no single user requested, the search covers every user of the caller's company.
            // For example, if users A and B are in company 1 and user C is in company 2, a caller
            // in company 1 gets the ids of A and B.
            if (string.IsNullOrEmpty(model.UserId))
            {
                model.UserIdList = model.Users.Where(a => a.CompanyId == model.CompanyId).Select(a => a.Value).ToList();
            }
            var list = _actionLogService.Value.AccountHistoryFilterBy(model);
            return Ok(list);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/user/post")]
        public IHttpActionResult Post([FromBody]UserAddModel model)
        {
            // The minimum password length is taken from system configuration before validation, so
            // a value sent by the client is overwritten.
            model.PasswordMinChar = SystemConfigs.PasswordMinChar;
            ResponseModel<UserViewModel> response = new ResponseModel<UserViewModel>();

            //model state validation
            var errorResult = _userService.Value.ValidateUserModelBeforeCreate(model);
            // When there are errors, Create is never called and the client gets an empty Models
            // list with the errors and status 200.
            if (errorResult.Any())
            {
                response.Models = new List<UserViewModel>();
                response.Errors.AddRange(errorResult);
                return Ok(response);
            }

            response = _userService.Value.Create(model);
            model.CreateName();
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/user/put")]
        public IHttpActionResult Put(UserViewModel model)
        {
            model.PasswordMinChar = SystemConfigs.PasswordMinChar;
           
            var user = GetUserData();
            ResponseModel<UserViewModel> response = new ResponseModel<UserViewModel>();
            // The stored user is loaded once and passed to both validation and Update, so both
            // work on the same record.
            var editUser = _userService.Value.FindUserById(model.Id);

            //model state validation
            var errorResult = _userService.Value.ValidateUserModelBeforeUpdate(model, editUser, user.Company.Id);
            if (errorResult.Any())
            {
                response.Models = new List<UserViewModel>();
                response.Errors.AddRange(errorResult);
                return Ok(response);
            }

            response = _userService.Value.Update(model,editUser);
            model.CreateName();
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/user/putunlock")]
        public IHttpActionResult Unlock([FromBody]IdNameHolderModel<string> model)
        {

            // A null model or an empty Id returns InsufficientInformation before any service call.
            if (string.IsNullOrEmpty(model?.Id))
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());

            var user = GetUserData();

            // The unlock itself uses only the target id and the acting user's id; Name is set on
            // the model separately.
            model.Name = _userService.Value.FindUserById<UserViewModel>(model.Id).FullName;
            var result = _userService.Value.UnlockUser(model.Id, user.User.UserId);

            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/user/postadminresetpassword")]
        public IHttpActionResult AdminResetPassword(
            [FromBody]ResetPasswordModel model)
        {
            // The acting user's id comes from the session. ResetPassword gets true here and false
            // in UserResetPassword.
            model.CurrentUserId = GetUserData().User.UserId;

            var result = _userService.Value.ResetPassword(model, true);
            model.Name = _userService.Value.FindUserById<UserViewModel>(model.UserId).FullName;

            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired(PermissionType.User_ChangeProfile)]
        [Route("api/user/postuserresetpassword")]
        public IHttpActionResult UserResetPassword([FromBody]ResetPasswordModel model)
        {
            // Any UserId sent by the client is overwritten with the session user's id.
            model.UserId = GetUserData().User.UserId;
          
            var result = _userService.Value.ResetPassword(model, false);
            model.Name = _userService.Value.FindUserById<UserViewModel>(model.UserId).FullName;
            return Ok(result);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.User_UpdateAccess)]
        [Route("api/user/getaccess")]
        public IHttpActionResult GetAccess([FromUri]IdNameHolderModel<string> model)
        {

            if (string.IsNullOrEmpty(model?.Id))
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());

            var user = GetUserData();

            model.Name = _userService.Value.FindUserById<UserViewModel>(model.Id).FullName;
            // Access is read for the session's reference period and the session's company, not for
            // values from the request.
            var result = _userService.Value.GetUserWithAccess(model.Id, user.Period.ReferencePeriod, user.Company.Id);

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/user/postaccess")]
        public IHttpActionResult PostAccess(UserAccessUpdateModel model)
        {
            CommonResponse response = new CommonResponse();
            _userService.Value.UpdateUserAccesses(model);
            var thisUser = _userService.Value.FindUserById<UserViewModel>(model.UserId);
            // The SSO status becomes ACCOUNT_PROPOSED only for an SSO user still in NEW_ACCOUNT
            // who now has at least one access entry; an empty AccessList leaves the status as it
            // is.
            if (thisUser.SSOUser && thisUser.SSOUserStatus == SSOLoginStatus.NEW_ACCOUNT && model.AccessList.Any())
            {
                //update user sso status
                _userService.Value.SetSSOUserLastStatus(thisUser.UserName, SSOLoginStatus.ACCOUNT_PROPOSED);
            }

            model.Name = thisUser.FullName;
            // When the edited user is also the creator recorded on the model, a refreshed token
            // goes back in the response and that user's token status is set to
            // USER_ROLE_OR_PERMISSION_UPDATED.
            if (model.UserId == model.CreatedByUserId)
            {
                response.Token = GetRefreshedToken();
                _tokenHandler.Value.SetTokenStatusCodeForUsers(new List<string>() { model.UserId }, CustomHttpStatusCodes.USER_ROLE_OR_PERMISSION_UPDATED);
            }

            return Ok(response);
        }

        [HttpGet]
        [Route("api/user/getprofile")]
        public IHttpActionResult GetProfile()
        {
            var user = GetUserData();
            // The profile is always the session user's own; the request carries no id.
            var model = _userService.Value.GetProfile(user.User.UserId);
            return Ok(model);
        }

        [HttpPost]
        [Route("api/user/putprofile")]
        public IHttpActionResult PutProfile([FromBody]UserProfileModel model)
        {

            CommonResponse response = new CommonResponse();
            var tokenUser = GetUserData().User;
            // A profile id that differs from the session user's id is rejected, so only the
            // caller's own profile can be edited here.
            if (model.Id != tokenUser.UserId)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var error = _userService.Value.EditProfile(model);
            model.Name = $"{model.FirstName} {model.LastName}";
            // On error, the response carries the error and no new token; on success, a refreshed
            // token is returned instead.
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }
            response.Token = GetRefreshedToken();

            return Ok(response);
        }
    }
}

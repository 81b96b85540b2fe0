/*
 * Serves the account endpoints: refreshing a token with the user's settings, completing a forced
 * password change and issuing a fresh token, logging off, and reading or overwriting security
 * configuration. ForceChangePassword is the one path through the two private GetTokenRequest
 * overloads. Both overloads authenticate the user, choose and persist an active company, resolve
 * period, company and permissions, and build the TokenRequest that the token service turns into a
 * token. Each service is wrapped in Lazy, so it is created only when an action first reads its
 * Value.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.ConnectedService.Contract;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Elmah.Contrib.WebApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using Domino.Security.Handler;
using Domino.Security.Utility;

namespace Domino.Web.Controllers.Api
{
    public class AccountController : ApiControllerBase
    {
        /// <summary>
        /// Lazy wrappers mean an action resolves only the services it touches; GetConfigs and
        /// Overwrite, for example, never create the user service.
        /// </summary>
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<ISSOService> _ssoUserService;
        /// <summary>
        /// Constructor
        /// </summary>
        public AccountController(IMapper mapper, Lazy<IUserService> userService, Lazy<ICommonService> commonService, Lazy<ISettingService> settingService,
            Lazy<ITokenService> tokenHandler, Lazy<ISSOService> ssoUserService) : base(commonService, tokenHandler,mapper)
        {
            _userService = userService;
            _settingService = settingService;
            _ssoUserService = ssoUserService;
        }

        // POST api/account/postrefreshtoken
        /// <summary>
        /// Refresh user token. This WebAPI method needs to one of the user roles.
        /// </summary>
        [HttpPost]
        [ValidateCaptcha]
        [Route("api/account/postrefreshtoken")]
        public IHttpActionResult RefreshToken()
        {
            var tokenViewModel = GetRefreshedToken();
            
            // Company and Period may be null on the refreshed token data; their ids then reach
            // LoadSettings as 0.
            tokenViewModel.Settings = _settingService.Value.LoadSettings(tokenViewModel.UserData.User.UserId, tokenViewModel.UserData.Company?.Id ?? 0, tokenViewModel.UserData.Period?.Id ?? 0);
            return Ok(tokenViewModel);
        }

        /// <summary>
        /// Validates the user credentials and retuns tokens, if user names findout.
        /// This WebAPI method does not need to one of the user roles.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("api/account/forcechangepassword")]
        public IHttpActionResult ForceChangePassword(ForceChangePassword model)
        {
            var user = _userService.Value.FindUserByUsername(model.UserName);
            // For SSO users the stored temp token is deleted before any password is set, whichever
            // branch below runs.
            if(user.SSOUser)
            {
                _userService.Value.DeleteTempToken(user.UserName);
            }
            // Only an SSO user whose SSO status is PasswordExpired goes through SSOSetPassword;
            // every other user, including SSO users in another status, goes through
            // ForceChangePassword. A false result from either maps to the invalid user or password
            // response.
            var result = (user.SSOUser && user.SSOUserStatus == SSOLoginStatus.PasswordExpired) ? _userService.Value.SSOSetPassword(user, model) : _userService.Value.ForceChangePassword(user, model);
            if (!result)
            {
                return ResponseMessage(CustomResponseMessages.InvalidUserOrPassword());
            }

            // The login model carries the new password, so the credentials overload authenticates
            // with the password just set; Otp is left at its default.
            var loginViewModel = new LoginViewModel { UserName = model.UserName, Password = model.NewPassword };
            CustomHttpStatusCodes? httpAuthorizeCode;
            // SSO users are authenticated from the stored User record rather than from
            // credentials.
            var tokenRequest = (user.SSOUser) ? GetTokenRequest(user, out httpAuthorizeCode) : GetTokenRequest(loginViewModel, out httpAuthorizeCode);

            // An error is returned only when there is no request and a code is set. The SSO
            // overload can return a non-null request together with a code, and that case continues
            // on to token generation.
            if (tokenRequest == null && httpAuthorizeCode != null)  // Invalid attempt to get a token
            {
                return ResponseMessage(CustomResponseMessages.ThrowCustomError(httpAuthorizeCode.Value));
            }

            // Captured so the settings lookup below reads the same token data that was mapped into
            // the view model.
            var tokenData = tokenRequest?.TokenData;
            var tokenResult = _tokenHandler.Value.GenerateToken(tokenRequest);
            var config = SystemConfigs.GetSecurityConfigs().SystemConfigsToClass<Config>();
            // The second item of the generated token result is turned into the distributed mini
            // token. The view model also receives the mapped token data, the security configs and
            // the permissions.
            var tokenViewModel = new TokenViewModel(TokenProvider.GetDistributedMiniToken(tokenResult.Item2), _mapper.Map<TokenDataViewModel>(tokenRequest?.TokenData), config, tokenRequest?.Permissions)
            {
                Settings = _settingService.Value.LoadSettings(tokenData.User.UserId, tokenData.Company?.Id ?? 0, tokenData.Period?.Id ?? 0),
                LastSuccessfulLogin = DateTime.Now
            };

            return Ok(tokenViewModel);
        }

        // POST api/account/postlogoff
        /// <summary>
        /// Logoff user. This WebAPI method does not need to one of the user roles.
        /// </summary>
        [Route("api/account/postlogoff")]
        [HttpPost]
        public IHttpActionResult LogOff()
        {
            var userData = GetUserData();
            // The token is removed by user name. SSO users are additionally logged out of the SSO
            // service.
            _tokenHandler.Value.RemoveToken(userData.User.UserName);
            if(userData.User.SSOUser)
            {
                _ssoUserService.Value.Logout();
            }
            return Ok();
        }
        /// <summary>
        /// Gets Security page configs
        /// </summary>
        [HttpGet]
        [Route("api/account/getconfigs")]
        public IHttpActionResult GetConfigs()
        {
            var res = _settingService.Value.GetSecurityItems();
            return Ok(res);
        }

        /// <summary>
        /// Overwrites Config
        /// </summary>
        [HttpPost]
        [Route("api/account/postoverwrite")]
        public IHttpActionResult Overwrite(CollectionContainerModel<KeyValuePair<int, object>> model)
        {
            var restartIIS = false;
            // UpdateSecurityItems reports through the out parameter whether the change needs a
            // restart.
            var res = _settingService.Value.UpdateSecurityItems(model.List, out restartIIS);

            // The restart flag is only ever set to true here and is never cleared by this action.
            if(restartIIS == true)
            {
                SystemConfigs.SetRestartIIS(true);
            }
            return Ok(res);
        }

        /// <summary>
        /// Gets TokenRequest from user credentials
        /// </summary>
        private TokenRequest GetTokenRequest(LoginViewModel model, out CustomHttpStatusCodes? code)
        {
            var tokenData = new TokenData();
            code = null;

            // Item1 is the authenticated user and Item2 an optional status code. A null user with
            // a code stops the flow at once.
            var authenticateUser = _userService.Value.AuthenticateUser(model.UserName, model.Password, model.Otp, false);
            if (authenticateUser.Item1 == null)
            {
                if (authenticateUser.Item2 != null)
                {
                    code = authenticateUser.Item2;
                    return null;
                }
            }

            var user = authenticateUser.Item1;
            tokenData.User = _mapper.Map<TokenUserInfo>(user);

            // Worked example of company choice: the stored ActiveCompanyId is 5, the user is not
            // authorized for 5, accessible companies are {3, 7}, and ActivePeriodsList holds
            // (company 3, period 10), (company 9, period 12), (company 7, period 15). The last
            // entry in an accessible company wins, giving company 7 and period 15. With no
            // matching entry the first accessible company, 3, is used. With no accessible company
            // this overload keeps 5, whereas the SSO overload resets to 0.
            var companyId = user.ActiveCompanyId;
            var activePeriodId = 0;
            if (companyId == 0)
            {
                // FirstOrDefault yields 0 when the user has no accessible company, which leads to
                // UserWithoutCompany below.
                companyId = _userService.Value.GetAccessibleCompaniesForUser(user.Id).FirstOrDefault();
            }
            else if (!(_userService.Value.AuthorizeUser(user.Id, companyId)))
            {
                var accessibleCompanies = _userService.Value.GetAccessibleCompaniesForUser(user.Id);
                var lastLoginPeriod = user.ActivePeriodsList.LastOrDefault(a => accessibleCompanies.Contains(a.CompanyId));
                if (lastLoginPeriod != null)
                {
                    companyId = lastLoginPeriod.CompanyId;
                    activePeriodId = lastLoginPeriod.PeriodId;
                }
                else if (accessibleCompanies.Any())
                {
                    companyId = accessibleCompanies.FirstOrDefault();
                }
            }

            // A company id of 0 means no usable company, so no token request is built.
            if (companyId == 0)
            {
                code = CustomHttpStatusCodes.UserWithoutCompany;
                return null;
            }

            // The chosen company is persisted as the user's active company before the period and
            // company are resolved.
            _userService.Value.SetUserActiveCompany(tokenData.User.UserId, companyId);

            // activePeriodId stays 0 unless it was taken from the last login period above.
            var tempPeriod = _commonService.Value.GetCurrentPeriodForUser(tokenData.User.UserId, companyId, activePeriodId, user.ActivePeriodsList);
            tokenData.Period = tempPeriod;
            // The company is resolved against the period's ReferencePeriod, which is null when no
            // period was found.
            tokenData.Company = _commonService.Value.GetCurrentCompanyForUser(companyId, tempPeriod?.ReferencePeriod);
            var permissions = _commonService.Value.RefreshPermissionTokenPart(tokenData);

            // The mapping part is refreshed only when a period exists and the company is Private.
            // Its result overwrites code and is carried in the request as ErrorCode instead of
            // aborting.
            if (tokenData.Period != null)
            {
                if (tokenData.Company.CompanyType == CompanyType.Private)
                {
                    code = _commonService.Value.RefreshMappingTokenPart(tokenData);
                }
            }
            var tokenRequest = new TokenRequest
            {
                TokenData = tokenData,
                CompanyId = tokenData.Company?.Id ?? 0,
                PeriodId = tokenData.Period?.Id ?? 0,
                UserId = tokenData.User.UserId,
                UserName = tokenData.User.UserName,
                Permissions = permissions,
                ErrorCode = code,
                NetworkIp = HttpContext.Current != null ? HttpContext.Current.Request.UserHostAddress : ""
            };
            // Mini token data is filled only after every field of the request has been assigned.
            tokenRequest.FillMiniTokenData();
            return tokenRequest;

        }

        /// <summary>
        /// Gets TokenRequest from an SSO user
        /// </summary>
        private TokenRequest GetTokenRequest(User user, out CustomHttpStatusCodes? code)
        {
            var tokenData = new TokenData();
            code = null;

            var authenticateUser = _userService.Value.AuthenticateSSOUser(user);
            if (authenticateUser.Item1 == null)
            {
                if (authenticateUser.Item2 != null)
                {
                    code = authenticateUser.Item2;
                    return null;
                }
            }

            var authenticatedUser = authenticateUser.Item1;
            tokenData.User = _mapper.Map<TokenUserInfo>(authenticatedUser);
            // The request is created early so that it can be returned carrying an error code when
            // authentication yields both a user and a code.
            var res = new TokenRequest { UserId = tokenData.User.UserId, UserName = user.UserName };
            // Both a user and a code are present: the partial request holds only user id and name,
            // and the caller treats it as non-null and goes on to generate a token.
            if (authenticateUser.Item1 != null)
            {
                if (authenticateUser.Item2 != null)
                {
                    code = authenticateUser.Item2;
                    return res;
                }
            }

            // Company and period selection read the User passed in, not the authenticated user
            // returned above.
            var companyId = user.ActiveCompanyId;
            var activePeriodId = 0;
            if (companyId == 0)
            {
                companyId = _userService.Value.GetAccessibleCompaniesForUser(user.Id).FirstOrDefault();
            }
            else if (!(_userService.Value.AuthorizeUser(user.Id, companyId)))
            {
                var accessibleCompanies = _userService.Value.GetAccessibleCompaniesForUser(user.Id);
                var lastLoginPeriod = user.ActivePeriodsList.LastOrDefault(a => accessibleCompanies.Contains(a.CompanyId));
                if (lastLoginPeriod != null)
                {
                    companyId = lastLoginPeriod.CompanyId;
                    activePeriodId = lastLoginPeriod.PeriodId;
                }
                else if (accessibleCompanies.Any())
                {
                    companyId = accessibleCompanies.FirstOrDefault();
                }
                else
                {
                    // With no accessible company the id is forced to 0, so the check below returns
                    // UserWithoutCompany.
                    companyId = 0;
                }
            }

            if (companyId == 0)
            {
                code = CustomHttpStatusCodes.UserWithoutCompany;
                return null;
            }

            _userService.Value.SetUserActiveCompany(tokenData.User.UserId, companyId);

            var tempPeriod = _commonService.Value.GetCurrentPeriodForUser(tokenData.User.UserId, companyId, activePeriodId, user.ActivePeriodsList);
            tokenData.Period = tempPeriod;
            tokenData.Company = _commonService.Value.GetCurrentCompanyForUser(companyId, tempPeriod?.ReferencePeriod);
            var permissions = _commonService.Value.RefreshPermissionTokenPart(tokenData);

            if (tokenData.Period != null)
            {
                if (tokenData.Company.CompanyType == CompanyType.Private)
                {
                    code = _commonService.Value.RefreshMappingTokenPart(tokenData);
                }
            }
            res.TokenData = tokenData;
            // Here FillMiniTokenData runs before CompanyId, PeriodId, Permissions, ErrorCode and
            // NetworkIp are assigned, which is the reverse of the order in the credentials
            // overload.
            res.FillMiniTokenData();
            res.CompanyId = tokenData.Company?.Id ?? 0;
            res.PeriodId = tokenData.Period?.Id ?? 0;
            res.Permissions = permissions;
            res.ErrorCode = code;
            res.NetworkIp = HttpContext.Current != null ? HttpContext.Current.Request.UserHostAddress : "";


            return res;
        }
    }
}

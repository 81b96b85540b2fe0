/*
 * Handles sign-in for the MVC front end: password login, single sign-on (SSO) login, emailing a
 * one-time password (OTP), reissuing a token for an already authorised caller, and serving the
 * captcha image. Password login runs through GetTokenRequest, which authenticates the user, picks
 * a company and period and builds a TokenRequest. GetToken then generates the tokens and returns a
 * camelCase JSON TokenViewModel with the user's settings. SSO login takes three requests: SSOLogin
 * redirects to the SSO login URL with a callback to account/postsso, that callback renders the
 * Login view with a temp token in ViewBag.tt, and a POST of that temp token to
 * account/postssotoken exchanges it for the same kind of token model. Session["ShowCaptcha"] and
 * Session["UserId"] are written by several actions, and most password-based exits expire the
 * captcha cookie.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Domino.ActionLogger.Filter;
using Domino.CommonResource.Enums;
using Domino.ConnectedService.Contract;
using Domino.DomainClasses;
using Domino.Helper;
using Domino.Helper.Filters;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.ServiceLayer;
using Domino.Utility;
using Domino.Utility.CustomActionResults;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers
{
    #region
    using System.Web;
    using System.Net;
    using System.Web.Mvc;
    using Domino.Security.Utility;
    using DomainClasses;
    using ViewModels;
    using Domino.CommonResource.Enums;
    #endregion

    /// <summary>
    /// Most dependencies are wrapped in Lazy, so a service is resolved only when an action first
    /// reads its Value; an action that never touches a service never builds it.
    /// </summary>
    public class AccountController : MvcControllerBase
    {
        #region fields

        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<ITokenService> _tokenHandler;
        private readonly Lazy<ISettingService> _settingService;
        private readonly Lazy<ICommonService> _commonService;
        private readonly Lazy<ISSOService> _ssoUserService;
        private readonly IMapper _mapper;
        private readonly Lazy<IAccessService> _accessService;
        private readonly Lazy<ICompanyService> _companyService;
        #endregion

        #region constructors
        /// <summary>
        /// Only stores the injected dependencies; creating the controller resolves no service.
        /// </summary>
        public AccountController(Lazy<IUserService> userService, Lazy<ITokenService> tokenHandler, Lazy<ISettingService> settingService, Lazy<ICommonService> commonService, Lazy<ISSOService> ssoUserService, IMapper mapper, Lazy<IAccessService> accessService, Lazy<ICompanyService> companyService)
        {
            _userService = userService;
            _tokenHandler = tokenHandler;
            _settingService = settingService;
            _commonService = commonService;
            _ssoUserService = ssoUserService;
            _mapper = mapper;
            _accessService = accessService;
            _companyService = companyService;
        }
        #endregion
        /// <summary>
        /// Keeps returnUrl in session state rather than passing it to the view; whether the captcha
        /// is shown comes from the system configuration, not from Session["ShowCaptcha"].
        /// </summary>
        [AllowAnonymous]
        public virtual ActionResult Login(string returnUrl)
        {
            Session["returnUrl"] = returnUrl;
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return View();
        }

        /// <summary>
        /// Builds the SSO callback from the current request's scheme and Authority, so the port is
        /// kept when it is not the default. The redirect target is whatever GetLoginUrl returns for
        /// that callback.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("account/ssologin")]
        public ActionResult SSOLogin()
        {
            ViewBag.tt = "";
            string host = Request.Url.Authority;
            string protocal = (Request.IsSecureConnection) ? "https" : "http";
            string redirectePath = string.Format("{0}://{1}/account/postsso", protocal, host);
            string directLoginUrl = _ssoUserService.Value.GetLoginUrl(redirectePath);
            return Redirect(directLoginUrl);
        }

        /// <summary>
        /// Sends the user to the BasicInfo Index page with id "404"; Forbidden below redirects to
        /// the same target.
        /// </summary>
        [AllowAnonymous]
        public virtual ActionResult NotFound()
        {
            return RedirectToAction("Index", "BasicInfo", new { id = "404" });
        }

        [AllowAnonymous]
        public virtual ActionResult Forbidden()
        {
            return RedirectToAction("Index", "BasicInfo", new { id = "404" });
        }

        /// <summary>
        /// Three outcomes depend on what GetTokenRequest returns. A null request with a code fails
        /// with that status. A request with a code fails with that status plus the user id. No code
        /// issues fresh tokens. The captcha cookie is expired on every exit, so each captcha answer
        /// serves one attempt.
        /// </summary>
        [AllowAnonymous]
        [ValidateCaptcha]
        [AjaxValidateAntiForgeryToken]
        [MvcLogger]
        [HttpPost]
        [Route("account/posttoken")]
        public virtual ActionResult GetToken(LoginViewModel model)
        {
            CustomHttpStatusCodes? code;
            TokenRequest tokenRequest = GetTokenRequest(model, out code);
            if (tokenRequest == null && code.HasValue)
            {
                // Only a credential failure switches the captcha on for the session; other failure
                // codes leave it as it was.
                if (code == CustomHttpStatusCodes.UserAuthenticationFailed)
                {
                    Session["ShowCaptcha"] = true;
                }
                RemoveCaptchaCookie();
                return new CustomHttpStatusCodeResult(code);
            }
            if (tokenRequest != null && code.HasValue)
            {
                RemoveCaptchaCookie();
                return new CustomHttpStatusCodeResult(code, tokenRequest.UserId);
            }
            // Any token already held under this user name is removed before a new one is
            // generated.
            if (_tokenHandler.Value.HasToken(model.UserName))
            {
                _tokenHandler.Value.RemoveToken(model.UserName);
            }

            // GenerateToken yields a pair; only Item2 is used here, reduced through
            // GetDistributedMiniToken into the token sent to the client.
            Tuple<string, string> securityTokens = _tokenHandler.Value.GenerateToken(tokenRequest);
            TokenData tokenData = tokenRequest?.TokenData;

            // The security configuration is converted to a Config object and returned along with
            // the token.
            var configs = SystemConfigs.GetSecurityConfigs().SystemConfigsToClass<Config>();
            var data = new TokenViewModel(TokenProvider.GetDistributedMiniToken(securityTokens.Item2),
                _mapper.Map<TokenDataViewModel>(tokenData), configs, tokenRequest?.Permissions);
            // A missing company or period is passed as 0 when loading settings.
            data.Settings = _settingService.Value.LoadSettings(tokenData.User.UserId, tokenData.Company?.Id ?? 0, tokenData.Period?.Id ?? 0);
            data.LastSuccessfulLogin = DateTime.Now;

            var jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            // The session key "UserId" holds the user name, not the numeric id.
            System.Web.HttpContext.Current.Session["UserId"] = tokenData.User.UserName;
            Session["ShowCaptcha"] = false;
            RemoveCaptchaCookie();
            return new JsonNetResult(data, jsonSerializerSettings);
        }

        /// <summary>
        /// SSO callback. Every path renders the Login view. Failures set ViewBag.co to the integer
        /// status code and leave tt empty, while every other path puts a fresh temp token in
        /// ViewBag.tt.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        [Route("account/postsso")]
        public virtual ActionResult GetToken(string ticket)
        {
            ViewBag.ShowCaptcha = false;
            ViewBag.tt = "";
            if (string.IsNullOrWhiteSpace(ticket))
            {
                ViewBag.co = (int)CustomHttpStatusCodes.SSOAuthenticationFailed;
                return View("Login");
            }
            // A ticket the SSO service cannot resolve to a user name is treated the same as a
            // missing ticket.
            string userName = _ssoUserService.Value.GetUserNameByTicket(ticket);
            if (string.IsNullOrWhiteSpace(userName))
            {
                ViewBag.co = (int)CustomHttpStatusCodes.SSOAuthenticationFailed;
                return View("Login");
            }
            var identity = _userService.Value.FindSSOUserByUsername(userName);
            if (identity == null)
            {
                // An unknown SSO name is claimable only if it is unique. If it is, a new SSO
                // account is created and a temp token is issued at once; otherwise the view gets
                // UnableToClaim.
                bool isUnique = _userService.Value.IsSSoUserNameUnique(string.Empty, userName);
                if (!isUnique)
                {
                    ViewBag.co = (int)CustomHttpStatusCodes.UnableToClaim;
                    return View("Login");
                }
                _userService.Value.CreateSSOAccount(userName);
                ViewBag.tt = _userService.Value.GenerateSSOUserTempToken(userName);
                return View("Login");
            }

            // The unclaimed case, the case with no accessible company and the normal case all end
            // the same way here. The postssotoken action tells them apart by reading the user's
            // SSOUserStatus.
            if (_userService.Value.GetSSOUserLastStatus(userName) != SSOLoginStatus.Claimed)
            {
                ViewBag.tt = _userService.Value.GenerateSSOUserTempToken(userName);
                return View("Login");
            }
            if (!_userService.Value.ExistsAnyAccessibleCompanyForUser(identity.Id))
            {
                ViewBag.tt = _userService.Value.GenerateSSOUserTempToken(userName);
                return View("Login");
            }
            ViewBag.tt = _userService.Value.GenerateSSOUserTempToken(userName);
            return View("Login");
        }

        /// <summary>
        /// Exchanges a temp token from the SSO callback for a real token. The answer is always an
        /// SSOLoginResponseModel serialised in camelCase, whose Status is Failed, the user's non-Ok
        /// SSO status, or Ok with the token.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        [Route("account/postssotoken")]
        public virtual ActionResult GetToken(SsoTempTokenHolder model)
        {
            SSOLoginResponseModel resModel = new SSOLoginResponseModel();
            IContractResolver resolver = new CamelCasePropertyNamesContractResolver();
            JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = resolver };

            string userName = _userService.Value.GetUserNameByTempToken(model.tt);
            // An unknown temp token fails with SSOAuthenticationFailed.
            if (string.IsNullOrWhiteSpace(userName))
            {
                resModel.Status = SSOLoginStatus.Failed;
                resModel.ErrorCode = CustomHttpStatusCodes.SSOAuthenticationFailed;
                return new JsonNetResult(resModel, settings);
            }
            var user = _userService.Value.FindSSOUserByUsername(userName);
            // For an unclaimed account the raw SSO user name is returned; for any other non-Ok
            // status the user's full name is returned. The temp token is deleted only after this
            // check, so it stays stored when the status is not Ok.
            if (user.SSOUserStatus != SSOLoginStatus.Ok)
            {
                resModel.UserName = user.SSOUserStatus == SSOLoginStatus.UnClaimed ? userName
                    : user.FullName;
                resModel.Status = user.SSOUserStatus;
                return new JsonNetResult(resModel, settings);
            }
            _userService.Value.DeleteTempToken(model.tt);
            ViewBag.tt = "";
            // Unlike the password path, any code from GetTokenRequest fails the SSO login, even
            // when a request was built.
            CustomHttpStatusCodes? code;
            if (_tokenHandler.Value.HasToken(userName))
            {
                _tokenHandler.Value.RemoveToken(userName);
            }
            TokenRequest tokenRequest = GetTokenRequest(user, out code);
            if (code.HasValue)
            {
                resModel.Status = SSOLoginStatus.Failed;
                resModel.ErrorCode = code.Value;
                return new JsonNetResult(resModel, settings);
            }
            Tuple<string, string> securityTokens = _tokenHandler.Value.GenerateToken(tokenRequest);
            TokenData tokenData = tokenRequest?.TokenData;

            var configs = SystemConfigs.GetSecurityConfigs().SystemConfigsToClass<Config>();
            var data = new TokenViewModel(TokenProvider.GetDistributedMiniToken(securityTokens.Item2),
                _mapper.Map<TokenDataViewModel>(tokenData), configs, tokenRequest?.Permissions);
            data.Settings = _settingService.Value.LoadSettings(tokenData.User.UserId, tokenData.Company?.Id ?? 0, tokenData.Period?.Id ?? 0);
            data.LastSuccessfulLogin = DateTime.Now;

            // Session state is updated the same way as in the password login, but the captcha
            // cookie is not touched here.
            System.Web.HttpContext.Current.Session["UserId"] = tokenData.User.UserName;
            Session["ShowCaptcha"] = false;

            resModel.Status = SSOLoginStatus.Ok;
            resModel.Token = data;
            return new JsonNetResult(resModel, settings);
        }

        /// <summary>
        /// The response is the same "OK" whether or not an OTP view model was found for the user
        /// name, and the email is sent only when one was found.
        /// </summary>
        [AllowAnonymous]
        [ValidateCaptcha]
        [AjaxValidateAntiForgeryToken]
        [HttpPost]
        [Route("account/postotp")]
        public ActionResult SendOTP(LoginViewModel model)
        {
            var userOTPViewModel = _userService.Value.GetOTPViewModel(model.UserName);
            if (userOTPViewModel != null)
                _userService.Value.SendOTPEmail(userOTPViewModel);
            return new JsonResult { Data = new { Result = "OK" } };
        }

        /// <summary>
        /// Not anonymous. The caller must already send a valid authorisation token, and the posted
        /// user name must match the token's user before the password and OTP are checked again.
        /// </summary>
        [ValidateCaptcha]
        [HttpPost]
        [MvcIpTracker]
        [MvcLogger]
        [Route("account/postnewtoken")]
        public virtual ActionResult GetNewToken(LoginViewModel model)
        {
            var auth = Request.GetAuthorizationType();
            // Custom status codes are cast to HttpStatusCode, so the response carries the numeric
            // value of the CustomHttpStatusCodes member.
            if (auth == AuthorizationType.None)
            {
                RemoveCaptchaCookie();
                return new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.UnableToGenerateSessionToken);
            }
            string inToken = Request.ReadTokenValue(auth);
            TokenData tokenData;
            if (!TokenProvider.IsAuthorizationToken(inToken, auth))
            {
                RemoveCaptchaCookie();
                return new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.UnableToGenerateSessionToken);
            }
            tokenData = TokenProvider.ReadTokenAsTokenData(inToken, auth);
            // Compared after ToLower, so "Alice" and "alice" match. On a mismatch the token
            // belonging to the token's own user is removed and the captcha is switched on.
            if (model.UserName.ToLower() != tokenData.User.UserName.ToLower())
            {
                Session["ShowCaptcha"] = true;
                if (_tokenHandler.Value.HasToken(tokenData.User.UserName))
                {
                    _tokenHandler.Value.RemoveToken(tokenData.User.UserName);
                }
                RemoveCaptchaCookie();
                return new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.IsNotAuthenticated);
            }
            // Unlike the initial login, the fourth argument here is true.
            var identity = _userService.Value.AuthenticateUser(model.UserName, model.Password, model.Otp, true);
            if (identity.Item2.HasValue)
            {
                CustomHttpStatusCodes status = identity.Item2.Value;
                if (status == CustomHttpStatusCodes.UserAuthenticationFailed)
                {
                    Session["ShowCaptcha"] = true;
                }
                RemoveCaptchaCookie();
                return new HttpStatusCodeResult((HttpStatusCode)status);
            }

            // The new token model is built from the existing token data, not through
            // GetTokenRequest, so no company or period is chosen again; settings are then loaded
            // from the refreshed model's user data.
            TokenViewModel data = _commonService.Value.RefreshToken(tokenData, null);

            data.Settings = _settingService.Value.LoadSettings(data.UserData.User.UserId, data.UserData.Company?.Id ?? 0, data.UserData.Period?.Id ?? 0);

            System.Web.HttpContext.Current.Session["UserId"] = tokenData.User.UserName;
            Session["ShowCaptcha"] = false;
            RemoveCaptchaCookie();
            var jsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
            return new JsonNetResult(data, jsonSerializerSettings);
        }

        [AllowAnonymous]
        public virtual CaptchaImageResult GetCaptcha()
        {
            return new CaptchaImageResult();
        }

        /// <summary>
        /// Returns null with a code when authentication yields no user but a code. Returns a
        /// request with a code when a user is found but a code is also set, or when no company is
        /// accessible. Otherwise it returns a complete request whose ErrorCode may come from the
        /// mapping step.
        /// </summary>
        private TokenRequest GetTokenRequest(LoginViewModel model, out CustomHttpStatusCodes? code)
        {
            TokenData data = new TokenData();
            code = null;
            var identity = _userService.Value.AuthenticateUser(model.UserName, model.Password, model.Otp, false);
            if (identity.Item1 == null)
            {
                if (identity.Item2.HasValue)
                {
                    code = identity.Item2;
                    return null;
                }
            }
            var user = identity.Item1;
            // A system-admin login with no authentication code skips the company-access checks
            // below and goes down the admin path.
            if (model.IsSystemAdmin() && !identity.Item2.HasValue)
            {
                return GetTokenRequestForAdmin(user, out code);
            }
            data.User = _mapper.Map<TokenUserInfo>(user);
            string ipAddress = Request.UserHostAddress;
            TokenRequest request = new TokenRequest() { UserId = data.User.UserId, UserName = model.UserName, NetworkIp = ipAddress };
            if (identity.Item1 != null)
            {
                if (identity.Item2.HasValue)
                {
                    code = identity.Item2;
                    return request;
                }
            }
            // Company choice: with ActiveCompanyId 0 the first accessible company is taken (0 if
            // none). If the active company is not authorised, the last active period whose company
            // is accessible wins. Example: active company 7 unauthorised, accessible {3,5},
            // periods (5,12),(9,4),(3,20) gives company 3, period 20. Failing that, the first
            // accessible company is taken, else 0.
            int companyId = user.ActiveCompanyId;
            int periodId = 0;
            if (companyId == 0)
            {
                companyId = _userService.Value.GetAccessibleCompaniesForUser(user.Id).FirstOrDefault();
            }
            else if (!_userService.Value.AuthorizeUser(user.Id, companyId))
            {
                var companies = _userService.Value.GetAccessibleCompaniesForUser(user.Id);
                var activePeriod = user.ActivePeriodsList.LastOrDefault(a => companies.Contains(a.CompanyId));
                if (activePeriod != null)
                {
                    companyId = activePeriod.CompanyId;
                    periodId = activePeriod.PeriodId;
                }
                else
                {
                    if (companies.Any())
                    {
                        companyId = companies.FirstOrDefault();
                    }
                    else
                    {
                        companyId = 0;
                    }
                }
            }
            // With no company the request is returned without TokenData, so GetToken answers with
            // UserHasNoAccessibleCompany and the user id.
            if (companyId == 0)
            {
                code = CustomHttpStatusCodes.UserHasNoAccessibleCompany;
                return request;
            }
            // The chosen company is stored as the user's active company before the period and
            // company for the token are looked up.
            _userService.Value.SetUserActiveCompany(data.User.UserId, companyId);
            var period = _commonService.Value.GetCurrentPeriodForUser(data.User.UserId, companyId, periodId, user.ActivePeriodsList);
            data.Period = period;
            data.Company = _commonService.Value.GetCurrentCompanyForUser(companyId, period?.ReferencePeriod);
            var permissions = _commonService.Value.RefreshPermissionTokenPart(data);
            // The mapping part is refreshed only for a DirectCompany with a period. A non-null
            // result becomes the out code, and GetToken then answers with that status instead of a
            // token.
            if ((data.Period != null) && (data.Company.CompanyType == CompanyType.DirectCompany))
            {
                code = _commonService.Value.RefreshMappingTokenPart(data);
            }
            request.TokenData = data;
            // FillMiniTokenData runs only after TokenData is assigned.
            request.FillMiniTokenData();
            request.CompanyId = data.Company?.Id ?? 0;
            request.PeriodId = data.Period?.Id ?? 0;
            request.Permissions = permissions;
            request.ErrorCode = code;
            return request;
        }
        /// <summary>
        /// Admin variant. There is no AuthorizeUser check and no SetUserActiveCompany call. An
        /// ActiveCompanyId of 0 falls back to the root company id, and periodId is always 0, so the
        /// period lookup relies on ActivePeriodsList.
        /// </summary>
        private TokenRequest GetTokenRequestForAdmin(DomainClasses.User user, out CustomHttpStatusCodes? code)
        {
            code = null;
            int companyId = user.ActiveCompanyId;
            int periodId = 0;
            if (companyId == 0)
            {
                companyId = _companyService.Value.GetRootId();
            }
            var period = _commonService.Value.GetCurrentPeriodForUser(user.Id, companyId, periodId, user.ActivePeriodsList);
            TokenData data = new TokenData()
            {
                User = _mapper.Map<TokenUserInfo>(user),
                Period = period,
                Company = _commonService.Value.GetCurrentCompanyForUser(companyId, period?.ReferencePeriod)
            };
            var permissions = _commonService.Value.RefreshPermissionTokenPart(data);
            if ((data.Period != null) && (data.Company.CompanyType == CompanyType.DirectCompany))
            {
                code = _commonService.Value.RefreshMappingTokenPart(data);
            }
            string ipAddress = Request.UserHostAddress;
            TokenRequest request = new TokenRequest() { UserId = data.User.UserId, UserName = user.UserName, NetworkIp = ipAddress, TokenData = data };
            request.FillMiniTokenData();
            request.CompanyId = data.Company?.Id ?? 0;
            request.PeriodId = data.Period?.Id ?? 0;
            request.Permissions = permissions;
            request.ErrorCode = code;
            return request;
        }

        /// <summary>
        /// SSO variant of the password overload with the same company and period rules.
        /// Authentication goes through AuthenticateSSOUser, and its returned user fills
        /// TokenUserInfo. Company selection, authorisation and the period list use the user passed
        /// in.
        /// </summary>
        private TokenRequest GetTokenRequest(User user, out CustomHttpStatusCodes? code)
        {
            TokenData data = new TokenData();
            code = null;
            var identity = _userService.Value.AuthenticateSSOUser(user);
            if (identity.Item1 == null)
            {
                if (identity.Item2.HasValue)
                {
                    code = identity.Item2;
                    return null;
                }
            }
            var newUser = identity.Item1;
            data.User = _mapper.Map<TokenUserInfo>(newUser);
            string ipAddress = Request.UserHostAddress;
            TokenRequest request = new TokenRequest() { UserId = data.User.UserId, UserName = user.UserName, NetworkIp = ipAddress };
            if (identity.Item1 != null)
            {
                if (identity.Item2.HasValue)
                {
                    code = identity.Item2;
                    return request;
                }
            }
            int companyId = user.ActiveCompanyId;
            int periodId = 0;
            if (companyId == 0)
            {
                companyId = _userService.Value.GetAccessibleCompaniesForUser(user.Id).FirstOrDefault();
            }
            else if (!_userService.Value.AuthorizeUser(user.Id, companyId))
            {
                var companies = _userService.Value.GetAccessibleCompaniesForUser(user.Id);
                var activePeriod = user.ActivePeriodsList.LastOrDefault(a => companies.Contains(a.CompanyId));
                if (activePeriod != null)
                {
                    companyId = activePeriod.CompanyId;
                    periodId = activePeriod.PeriodId;
                }
                else
                {
                    if (companies.Any())
                    {
                        companyId = companies.FirstOrDefault();
                    }
                    else
                    {
                        companyId = 0;
                    }
                }
            }
            if (companyId == 0)
            {
                code = CustomHttpStatusCodes.UserHasNoAccessibleCompany;
                return request;
            }
            _userService.Value.SetUserActiveCompany(data.User.UserId, companyId);
            var period = _commonService.Value.GetCurrentPeriodForUser(data.User.UserId, companyId, periodId, user.ActivePeriodsList);
            data.Period = period;
            data.Company = _commonService.Value.GetCurrentCompanyForUser(companyId, period?.ReferencePeriod);
            var permissions = _commonService.Value.RefreshPermissionTokenPart(data);
            if ((data.Period != null) && (data.Company.CompanyType == CompanyType.DirectCompany))
            {
                code = _commonService.Value.RefreshMappingTokenPart(data);
            }
            request.TokenData = data;
            request.FillMiniTokenData();
            request.CompanyId = data.Company?.Id ?? 0;
            request.PeriodId = data.Period?.Id ?? 0;
            request.Permissions = permissions;
            request.ErrorCode = code;
            return request;
        }
        /// <summary>
        /// A cookie cannot be deleted directly, so a cookie with the same name that expired one
        /// second ago is sent back. This happens only when the request carried the captcha cookie.
        /// </summary>
        private void RemoveCaptchaCookie()
        {
            if (Request.Cookies["captchastring"] != null)
            {
                HttpCookie newCookie = new HttpCookie("captchastring")
                {
                    Expires = DateTime.Now.AddSeconds(-1)
                };
                Response.Cookies.Add(newCookie);
            }
        }
    }
}

/*
 * Exercises the account flows of a JobSite end to end: the MVC GetToken sign-in, the token it
 * returns used against the Web API, token refresh and log-off, captcha checking, forced password
 * change, counting of wrong passwords, and SSO sign-in. SeedUser builds the fixture most tests
 * share: one active user bound through an Access to root company 1 in period 5. MiniToken turns a
 * login answer into the token the API expects, and the tests install it with UseToken before any
 * API call. FilteredAction runs an action through its MVC action filters, which a direct
 * controller call skips. Each test opens its own JobSite in a using block, so seeded data does not
 * leak between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Utility.CustomActionResults;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Xunit;
using MvcAccount = Domino.Web.Controllers.AccountController;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J1 sign-in, token and sign-off; J2 sign-in through SSO.</summary>
    [Collection("TestSite")]
    public class AccountJobTests
    {
        /// <summary>
        /// The plain password that SeedUser hashes and that every login meant to succeed sends; any
        /// other string is expected to fail.
        /// </summary>
        private const string Password = "Pass#1234";

        /// <summary>A user of company 1 whose password hash and profile code are made as UserService makes them.</summary>
        private static User SeedUser(JobSite site)
        {
            // Computed once because both PasswordHash and ProfileCode are built from it; the
            // profile code is the id, a caret and this same hash, encrypted.
            var hash = CryptoHelper.HashPassword(Password);
            // The user name is stored in lower case; the first test signs in as "ALI", so it
            // expects the lookup to ignore case.
            var user = new User { Id = "u1", UserName = "ali", StateType = StateType.Active, PasswordHash = hash, ProfileCode = CryptoHelper.Encrypt("u1^" + hash) };
            site.Db.Seed(user);
            // Company 1 is the root group company; the Company row ties it to period 5, which the
            // login answer is expected to report.
            site.Db.Seed(new CompanyBasic { Id = 1, IsRoot = true, Name = "Holding", CompanyType = CompanyType.Group });
            site.Db.Seed(new Company { Id = 1, PeriodId = 5, StateType = StateType.Active });
            site.Db.Seed(new Period { Id = 5, ReferencePeriod = 5, CreatedByCategoryId = 1, StateType = StateType.Active });
            // An Access of type Company carrying the UserFilterBy permission; through the
            // UserAccess below it binds u1 to company 1, which login then makes the active
            // company.
            site.Db.Seed(new Access { Id = 1, Name = "all", AccessType = AccessType.Company, Permissions = new[] { new AccessPermission { AccessId = 1, PermissionType = PermissionType.UserFilterBy } } });
            site.Db.Seed(new UserAccess { UserId = "u1", AccessId = 1, CompanyId = 1 });
            return user;
        }

        /// <summary>The mini token put back together from the parts the login spreads over its answer, as the client does.</summary>
        private static string MiniToken(TokenViewModel token)
        {
            // Collects the eight token parts in order, so part N sits at index N-1 of values.
            var u = token.UserData;
            var values = new[] { u.User.TokenPart1, u.Company.TokenPart2, u.Period.TokenPart3, token.SystemData.TokenPart4, u.TokenPart5, u.User.TokenPart6, token.SystemData.TokenPart7, u.Period.TokenPart8 };
            // Strips every '0' and '9' from TokenDistribution; the remaining digits give the order
            // of the parts. For example, if what remains starts "21", the token begins with
            // TokenPart2 and then TokenPart1.
            var orders = u.Company.TokenDistribution.Replace("0", "").Replace("9", "");
            // Each digit minus '1' gives an index into values, so '1' picks index 0. Only the
            // first eight digits are used, and fewer than eight remaining digits throws.
            return string.Concat(Enumerable.Range(0, 8).Select(i => values[orders[i] - '1']));
        }

        /// <summary>
        /// Status code plus body text, used as the failure message of the success asserts; when
        /// there is no content, only the status and a space remain.
        /// </summary>
        private static string Body(HttpResponseMessage response) => response.StatusCode + " " + response.Content?.ReadAsStringAsync().Result;

        [Fact]
        public void LoginGivesATokenTheApiAcceptsUntilLogoff()
        {
            using (var site = new JobSite())
            {
                var user = SeedUser(site);
                // Answers SpGetListOfEntities with one company named "Holding" for each requested
                // id, so the company lookups made during login find something.
                site.Db.OnProcedure(SqlStoreProcedures.SpGetListOfEntities, input => ((SpGetListOfEntitiesInput)input).IdList.Select(c => new CompanyViewModel { Id = c.Id, Name = "Holding" }));
                var account = site.Mvc<MvcAccount>();

                // Called directly on the controller, so no action filter runs; the upper-case name
                // checks the case-insensitive match.
                var login = Assert.IsType<JsonNetResult>(account.GetToken(new LoginViewModel { UserName = "ALI", Password = Password }));
                var token = (TokenViewModel)login.ResponseBody;
                Assert.Equal(1, token.UserData.Company.Id);
                Assert.Equal(5, token.UserData.Period.Id);
                // The session is expected to hold the user name, not the id "u1".
                Assert.Equal("ali", account.Session["UserId"]);
                // Reads the seeded object itself, so it relies on the login writing the active
                // company onto that same instance.
                Assert.Equal(1, user.ActiveCompanyId);

                // From here on, API requests carry the reassembled token.
                site.UseToken(MiniToken(token));
                var options = site.GetFrom("api/common/getcurrentoptions?defaultList=true");
                Assert.True(options.IsSuccessStatusCode, Body(options));
                Assert.Equal(1, (int)JobSite.Json(options)[0]["id"]);
                // The refreshed token replaces the old one before log-off, so the log-off below is
                // made with the refreshed token.
                var refreshed = site.Post("api/account/postrefreshtoken", null);
                Assert.True(refreshed.IsSuccessStatusCode, Body(refreshed));
                site.UseToken(MiniToken(JobSite.Json(refreshed).ToObject<TokenViewModel>()));

                var logoff = site.Post("api/account/postlogoff", null);
                Assert.True(logoff.IsSuccessStatusCode, Body(logoff));
                // After log-off the token service holds no token for the user, and the same API
                // call then answers with the custom Unauthorized code.
                Assert.False(site.Get<ITokenService>().HasToken("ali"));
                Assert.Equal((HttpStatusCode)CustomHttpStatusCodes.Unauthorized, site.GetFrom("api/common/getcurrentoptions?defaultList=true").StatusCode);
            }
        }

        /// <summary>Runs an MVC action inside its action filters ([ValidateCaptcha], [MvcLogger], ...) as ControllerActionInvoker does.</summary>
        private sealed class FilteredAction : ControllerActionInvoker
        {
            /// <summary>
            /// Picks the public AccountController method with this name whose only parameter has
            /// the model's type; GetToken has several overloads, so the parameter type chooses
            /// between them. Single throws if none matches, or if a method of that name does not
            /// take exactly one parameter.
            /// </summary>
            public static ActionResult Run(Controller controller, string method, object model)
            {
                var info = typeof(MvcAccount).GetMethods().Single(m => m.Name == method && m.GetParameters().Single().ParameterType == model.GetType());
                var action = new ReflectedActionDescriptor(info, method, new ReflectedControllerDescriptor(controller.GetType()));
                // Collects the action filters the registered providers give for this controller
                // and action, such as attribute filters.
                var filters = new FilterInfo(FilterProviders.Providers.GetFilters(controller.ControllerContext, action)).ActionFilters;
                // InvokeActionMethodWithFilters is protected, so it is reached through this
                // subclass. The dictionary key "model" must match the action's parameter name. The
                // result is whatever the filter chain returns: the action's own result, or a
                // result a filter put in its place, as the captcha test shows.
                return new FilteredAction().InvokeActionMethodWithFilters(controller.ControllerContext, filters, action, new Dictionary<string, object> { { "model", model } }).Result;
            }
        }

        /// <summary>
        /// With the default settings no captcha is asked for, and the filtered login is logged as
        /// one successful entry with no failed attempts.
        /// </summary>
        [Fact]
        public void AFormLoginWithTheShippedSettingsPassesItsFiltersAndIsListedInTheLoginHistory()
        {
            using (var site = new JobSite())
            {
                SeedUser(site);
                site.Db.OnProcedure(SqlStoreProcedures.SpGetListOfEntities, input => ((SpGetListOfEntitiesInput)input).IdList.Select(c => new CompanyViewModel { Id = c.Id, Name = "Holding" }));
                var account = site.Mvc<MvcAccount>();

                // the login page shows no captcha, and the form's post is taken without one
                Assert.False((bool)Assert.IsType<ViewResult>(account.Login("/")).ViewBag.ShowCaptcha);
                var token = (TokenViewModel)Assert.IsType<JsonNetResult>(FilteredAction.Run(account, "GetToken", new LoginViewModel { UserName = "ali", Password = Password })).ResponseBody;

                site.UseToken(MiniToken(token));
                var history = site.GetFrom("api/actionlog/getloginhistory");
                Assert.True(history.IsSuccessStatusCode, Body(history));
                // Single also proves that exactly one history entry exists: the login just made.
                var entry = Assert.Single(JobSite.Json(history)["models"]);
                Assert.Equal((int)ActionResultState.Success, (int)entry["resultState"]);
                Assert.Equal(0, (int)JobSite.Json(history)["failedLoginCount"]);
            }
        }

        /// <summary>
        /// With ShowCaptcha on and IgnoreCaptcha off, the captcha filter refuses a login until the
        /// request carries both a captcha cookie and a posted answer.
        /// </summary>
        [Fact]
        public void ACheckedCaptchaMustBeAnswered()
        {
            using (var site = new JobSite())
            using (new SettingsJobTests.SettingsInSite(site.Root))
            {
                SeedUser(site);
                site.Db.OnProcedure(SqlStoreProcedures.SpGetListOfEntities, input => ((SpGetListOfEntitiesInput)input).IdList.Select(c => new CompanyViewModel { Id = c.Id, Name = "Holding" }));
                // Overwrites the two security settings inside the SettingsInSite scope opened
                // above.
                SystemConfigs.OverwriteConfigs(new List<KeyValuePair<SecurityItem, object>> { new KeyValuePair<SecurityItem, object>(SecurityItem.ShowCaptcha, true), new KeyValuePair<SecurityItem, object>(SecurityItem.IgnoreCaptcha, false) });
                var account = site.Mvc<MvcAccount>();
                // The model carries a captcha value, yet the first run below is still refused, so
                // the model field alone does not satisfy the filter.
                var login = new LoginViewModel { UserName = "ali", Password = Password, Captcha = "4321" };

                var noCaptcha = Assert.IsType<HttpStatusCodeResult>(FilteredAction.Run(account, "GetToken", login));
                // The refusal comes from a filter as a plain HttpStatusCodeResult carrying the
                // custom CaptchaValueError code.
                Assert.Equal((int)CustomHttpStatusCodes.CaptchaValueError, noCaptcha.StatusCode);

                // the captcha cookie as getcaptcha issues it, and the posted answer
                System.Web.HttpContext.Current.Request.Cookies.Add(new System.Web.HttpCookie("captchastring", Domino.Security.Utility.CaptchaHelpers.Encrypt(4321)));
                // A value provider supplies the posted "Captcha" field to the filter, matching the
                // number encrypted into the cookie; with both present the filtered run reaches
                // GetToken and returns JSON.
                account.ValueProvider = new NameValueCollectionValueProvider(new System.Collections.Specialized.NameValueCollection { { "Captcha", "4321" } }, System.Globalization.CultureInfo.InvariantCulture);
                Assert.IsType<JsonNetResult>(FilteredAction.Run(account, "GetToken", login));
            }
        }

        /// <summary>
        /// A user flagged to change their password is refused with ForceChangePassword, changes it
        /// through the API, and can then sign in with the new password.
        /// </summary>
        [Fact]
        public void AForcedPasswordChangeSignsInWithTheNewPassword()
        {
            using (var site = new JobSite())
            {
                var user = SeedUser(site);
                // Set after seeding on the same instance, so the login below sees the flag.
                user.ForceToChangePassword = true;

                var forced = Assert.IsType<CustomHttpStatusCodeResult>(site.Mvc<MvcAccount>().GetToken(new LoginViewModel { UserName = "ali", Password = Password }));
                Assert.Equal(CustomHttpStatusCodes.ForceChangePassword, (CustomHttpStatusCodes)forced.StatusCode);
                // The refusal names the user id, which the client needs for the change that
                // follows.
                Assert.Equal("u1", forced.GetUserId);

                // Posted without installing any token; the request identifies the user only by
                // name and the new password, given twice.
                var changed = site.Post("api/account/forcechangepassword", new ForceChangePassword { UserName = "ali", NewPassword = "Newp#12345", ConfirmPassword = "Newp#12345" });
                Assert.True(changed.IsSuccessStatusCode, Body(changed));
                // The answer uses short keys; ud.ur.un is expected to hold the user name, so the
                // change itself answers with token data.
                Assert.Equal("ali", (string)JobSite.Json(changed)["ud"]["ur"]["un"]);
                Assert.IsType<JsonNetResult>(site.Mvc<MvcAccount>().GetToken(new LoginViewModel { UserName = "ali", Password = "Newp#12345" }));
            }
        }

        /// <summary>
        /// Runs once through the MVC controller and once through the API endpoint, expecting the
        /// same refusal from both.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WrongPasswordIsRefusedAndCounted(bool throughTheSite)
        {
            using (var site = new JobSite())
            {
                var user = SeedUser(site);

                // The MVC path yields a CustomHttpStatusCodeResult and the API path an HTTP
                // response; both are reduced to an int so one assert covers them.
                var status = throughTheSite
                    ? Assert.IsType<CustomHttpStatusCodeResult>(site.Mvc<MvcAccount>().GetToken(new LoginViewModel { UserName = "ali", Password = "wrong" })).StatusCode
                    : (int)site.Post("api/dominoendpoint/login", new ApiLoginViewModel { UserName = "ali", Password = "wrong" }).StatusCode;

                Assert.Equal(CustomHttpStatusCodes.InvalidUsernamePassword, (CustomHttpStatusCodes)status);
                // One wrong attempt raises the failure count from 0 to 1 and issues no token.
                Assert.Equal(1, user.AccessFailedCount);
                Assert.False(site.Get<ITokenService>().HasToken("ali"));
            }
        }

        /// <summary>
        /// A wrong password under the system admin's name is refused without a token, and a wrong
        /// password typed under a user who is already signed in leaves that user's token valid.
        /// </summary>
        [Fact]
        public void AWrongPasswordNeitherSignsTheAdminInNorSignsTheSignedInUserOut()
        {
            using (var site = new JobSite())
            {
                SeedUser(site);
                site.Db.OnProcedure(SqlStoreProcedures.SpGetListOfEntities, input => ((SpGetListOfEntitiesInput)input).IdList.Select(c => new CompanyViewModel { Id = c.Id, Name = "Holding" }));
                var hash = CryptoHelper.HashPassword(Password);
                var admin = UserNameHolderExtensions.GetSystemAdminUsername();
                // The admin gets the same password hash as ali, so only the wrong password makes
                // the login fail.
                site.Db.Seed(new User { Id = "a1", UserName = admin, StateType = StateType.Active, PasswordHash = hash, ProfileCode = CryptoHelper.Encrypt("a1^" + hash) });
                var account = site.Mvc<MvcAccount>();

                var refused = Assert.IsType<CustomHttpStatusCodeResult>(account.GetToken(new LoginViewModel { UserName = admin, Password = "wrong" }));
                Assert.Equal(CustomHttpStatusCodes.InvalidUsernamePassword, (CustomHttpStatusCodes)refused.StatusCode);
                Assert.False(site.Get<ITokenService>().HasToken(admin));

                // ali is signed in; a wrong password typed under his name leaves his token working
                site.UseToken(MiniToken((TokenViewModel)Assert.IsType<JsonNetResult>(account.GetToken(new LoginViewModel { UserName = "ali", Password = Password })).ResponseBody));
                // A separate controller instance makes the failed attempt; the API call after it
                // still has to succeed with ali's token.
                Assert.IsType<CustomHttpStatusCodeResult>(site.Mvc<MvcAccount>().GetToken(new LoginViewModel { UserName = "ali", Password = "wrong" }));
                var options = site.GetFrom("api/common/getcurrentoptions?defaultList=true");
                Assert.True(options.IsSuccessStatusCode, Body(options));
            }
        }

        /// <summary>The sign-in provider's stand-in program, where SSOService runs it for the client "Test".</summary>
        private static void InstallTestProvider(JobSite site)
        {
            // Walks up from the test binaries folder until a folder holding "stubs" is found; if
            // none exists, GetDirectoryName eventually returns null and Path.Combine throws.
            var from = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(from, "stubs"))) from = Path.GetDirectoryName(from.TrimEnd(Path.DirectorySeparatorChar));
            from = Path.Combine(from, "stubs", "TestConnectedService", "bin", "Debug");
            // The folder name "Test" matches the Client setting the SSO test writes, so the site
            // finds the program there.
            var to = Directory.CreateDirectory(Path.Combine(site.Root, "Files", "ConnectedService", "Test")).FullName;
            // Copies the program and the Newtonsoft.Json library it sits beside; File.Copy here
            // does not overwrite an existing file.
            foreach (var file in new[] { "TestConnectedService.exe", "Newtonsoft.Json.dll" }) File.Copy(Path.Combine(from, file), Path.Combine(to, file));
        }

        [Fact]
        public void SsoLoginSendsToTheProviderAndOpensAnAccountForItsUser()
        {
            using (var site = new JobSite())
            using (new SettingsJobTests.SettingsInSite(site.Root))
            {
                SeedUser(site);
                InstallTestProvider(site);
                // Selects the client "Test", whose program InstallTestProvider has just copied in.
                SystemConfigs.OverwriteConfigs(new List<KeyValuePair<SecurityItem, object>> { new KeyValuePair<SecurityItem, object>(SecurityItem.Client, "Test") });
                var account = site.Mvc<MvcAccount>();

                // SSOLogin answers with a redirect whose URL comes back through /account/postsso
                // carrying a ticket.
                var provider = Assert.IsType<RedirectResult>(account.SSOLogin()).Url;
                Assert.Contains("/account/postsso?ticket=", provider);
                // Everything after "ticket=" (seven characters) is passed on as the ticket,
                // including anything that follows it in the URL.
                var back = Assert.IsType<ViewResult>(account.GetToken(provider.Substring(provider.IndexOf("ticket=") + 7)));

                // The ticket leads back to the Login view, with a temporary token in ViewBag.tt.
                Assert.Equal("Login", back.ViewName);
                // Handling the ticket opens an account for the provider's user "sso.user", marked
                // as an SSO user.
                var opened = site.Db.Set<User>().Single(u => u.UserName == "sso.user");
                Assert.True(opened.SSOUser);
                // Exchanging the temporary token gives a Waiting status for that user rather than
                // a finished sign-in.
                var answer = (SSOLoginResponseModel)Assert.IsType<JsonNetResult>(account.GetToken(new SsoTempTokenHolder { tt = (string)back.ViewBag.tt })).ResponseBody;
                Assert.Equal((SSOLoginStatus.Waiting, "sso.user"), (answer.Status, answer.UserName));
            }
        }

        [Fact]
        public void SsoTokenIsRefusedForAnUnknownTempToken()
        {
            using (var site = new JobSite())
            {
                // No user is seeded and no ticket was issued, so any temporary token is unknown
                // and the answer is Failed with SSOAuthenticationFailed.
                var answer = (SSOLoginResponseModel)Assert.IsType<JsonNetResult>(site.Mvc<MvcAccount>().GetToken(new SsoTempTokenHolder { tt = "unknown" })).ResponseBody;

                Assert.Equal(SSOLoginStatus.Failed, answer.Status);
                Assert.Equal(CustomHttpStatusCodes.SSOAuthenticationFailed, answer.ErrorCode);
            }
        }
    }
}

/*
 * Exercises users, access roles, online users, account history, the activity log and the login
 * history through a signed-in JobSite. Each test seeds the signed-in user as "manager" under its
 * own user id. Login history entries are written directly into the "Ach" log of the file store for
 * the current Persian month and read back. Ok asserts a successful status and parses the body, so
 * refusals arrive as error codes inside a successful response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// J4: users, access roles, online users, account history (UserController, AccessController, OnlineUserController);
    /// J5: activity log and login history (ActionLogController), read from the log files ("Uact", "Ach") of the file store.
    /// </summary>
    [Collection("TestSite")]
    public class UsersJobTests
    {
        private const int CompanyId = 1;

        /// <summary>
        /// Seeds the signed-in user with a first and last name, which the online-user, activity and
        /// history listings show joined by a space.
        /// </summary>
        private static JobSite Open(string userId)
        {
            var site = new JobSite();
            site.Db.Seed(new User { Id = userId, UserName = "manager", FirstName = "مدیر", LastName = "سامانه", CreatedByCategoryId = CompanyId });
            site.SignIn(new TokenUserInfo { UserId = userId, UserName = "manager" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary }, null,
                PermissionType.UserFilterBy, PermissionType.UserPost, PermissionType.AccessFilterBy, PermissionType.AccessPost, PermissionType.OnlineUserFilterBy, PermissionType.ActionLogFilterBy);
            return site;
        }

        /// <summary>
        /// The body is read before the status is asserted, so a failing call shows its body as the
        /// assertion message.
        /// </summary>
        private static JToken Ok(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(response.IsSuccessStatusCode, body);
            return JToken.Parse(body);
        }

        [Fact]
        public void UsersAndRolesAreCreatedAndListed()
        {
            using (var site = Open("j4-user"))
            {
                var created = Ok(site.Post("api/user/post", new UserAddModel { FirstName = "سارا", LastName = "کریمی", UserName = "sara", Password = "Ab#12345678x" }));
                Assert.Empty(created["errors"]);
                var user = site.Db.Set<User>().Local.Single(u => u.UserName == "sara");
                // The creator's category is the signed-in company.
                Assert.Equal(CompanyId, user.CreatedByCategoryId);
                // The password is not stored as given.
                Assert.NotEqual("Ab#12345678x", user.PasswordHash);
                var users = Ok(site.GetFrom("api/user/filterby?sortProperty=UserName&pageNumber=1&pageSize=10"));
                // The listing is sorted in the test, so only membership is checked.
                Assert.Equal(new[] { "manager", "sara" }, users["list"].Select(u => (string)u["userName"]).OrderBy(n => n));

                // A subsidiary role carrying one permission.
                var role = Ok(site.Post("api/access/post", new AccessAddModel { Name = "حسابرسان", AccessType = AccessType.Subsidiary, Permissions = new List<PermissionViewModel> { new PermissionViewModel { PermissionType = PermissionType.UserFilterBy } } }));
                Assert.Empty(role["errors"]);
                Assert.Equal(PermissionType.UserFilterBy, site.Db.Set<Access>().Local.Single(a => a.Name == "حسابرسان").Permissions.Single().PermissionType);
                Assert.Equal("حسابرسان", (string)Ok(site.GetFrom("api/access/filterby?sortProperty=Name&pageNumber=1&pageSize=10"))["list"].Single()["name"]);

                // The only online user is the signed-in one.
                var online = Ok(site.GetFrom("api/onlineuser/filterby?sortProperty=LastLogin&pageNumber=1&pageSize=10"))["list"].Single();
                Assert.Equal("j4-user", (string)online["userId"]);
                Assert.Equal("مدیر سامانه", (string)online["userName"]);
            }
        }

        [Fact]
        public void ATakenUserNameIsRefused()
        {
            using (var site = Open("j4-taken"))
            {
                // "manager" is already taken by the seeded user, so only the seeded user remains.
                var refused = Ok(site.Post("api/user/post", new UserAddModel { FirstName = "سارا", LastName = "کریمی", UserName = "manager", Password = "Ab#12345678x" }));
                Assert.Equal("UnacceptableUserName", (string)refused["errors"].Single()["code"]);
                Assert.Single(site.Db.Set<User>().Local);
            }
        }

        [Fact]
        public void ActivityAccountAndLoginHistoryAreReadFromTheLogStore()
        {
            using (var site = Open("j5-user"))
            {
                var store = site.Get<ISimpleFileStorage>();
                // Entries are stored under the current Persian year-and-month key, which the
                // history reads use.
                var month = DateTime.Now.ToPersianYearAndMonthString();
                foreach (var state in new[] { ActionResultState.Failed, ActionResultState.Successful })
                    store.AddOrUpdate("Ach", new AccountHistory { AccountId = "j5-user", UserId = "j5-user", ActionName = ActionName.Login, ResultState = state, Date = DateTime.Now.AddMinutes(-(int)state), NetworkIp = "127.0.0.1" }, month);

                // This call is made so that a FilterBy action is logged for the activity listing.
                Ok(site.GetFrom("api/user/filterby?sortProperty=UserName&pageNumber=1&pageSize=10"));
                var activity = Ok(site.GetFrom("api/actionlog/filterby?sortProperty=Date&pageNumber=1&pageSize=10"))["list"];
                // The action name is compared with the Persian resource name of FilterBy.
                Assert.Contains(activity, a => (string)a["userName"] == "مدیر سامانه" && (string)a["actionName"] == ActionName.FilterBy.GetResourceField().FaName);

                var logins = Ok(site.GetFrom("api/actionlog/getloginhistory"));
                // One of the two logins failed.
                Assert.Equal(1, (int)logins["failedLoginCount"]);
                Assert.Equal(2, logins["models"].Count());

                var history = Ok(site.GetFrom("api/userContent/filterby?sortProperty=Date&pageNumber=1&pageSize=10"))["list"];
                // Both written entries appear in the account history, each with the user's full
                // name.
                Assert.Equal(2, history.Count());
                Assert.All(history, h => Assert.Equal("مدیر سامانه", (string)h["userName"]));
            }
        }

        [Fact]
        public void TheActivityLogNeedsASortProperty()
        {
            // Without sortProperty the route answers the InsufficientInformations status instead
            // of a list.
            using (var site = Open("j5-nosort"))
                Assert.Equal((int)CustomHttpStatusCodes.InsufficientInformations, (int)site.GetFrom("api/actionlog/filterby?pageNumber=1&pageSize=10").StatusCode);
        }
    }
}

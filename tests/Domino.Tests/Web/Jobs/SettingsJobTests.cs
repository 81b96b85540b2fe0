/*
 * Exercises the security settings and the blocked-IP settings through a signed-in JobSite, calling
 * the account, common and endpoint routes as the browser would. Security settings are listed,
 * saved with a restart warning, applied in memory, written to SecurityConfig.json, and reported as
 * needing a restart exactly once. A wrongly typed value is refused and the old value stays.
 * SettingsInSite redirects the static SystemConfigs file path into the temp site root and puts its
 * static state back on disposal, so it wraps each test that writes security settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J3: the security settings (SecurityConfig.json) and the system settings (blocked IPs in the file store).</summary>
    [Collection("TestSite")]
    public class SettingsJobTests
    {
        /// <summary>
        /// Signs in admin u1 for subsidiary company 1 with no period and only the PutSystemSettings
        /// permission, which is enough for every route these tests call.
        /// </summary>
        private static JobSite Open()
        {
            var site = new JobSite();
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary }, null, PermissionType.PutSystemSettings);
            return site;
        }

        /// <summary>
        /// SystemConfigs writes back the file it read at start (the repo's site folder): for the test it writes into the temp
        /// site root instead, and its settings are put back afterwards.
        /// </summary>
        internal sealed class SettingsInSite : IDisposable
        {
            /// <summary>
            /// Reads a non-public static field of SystemConfigs by name; if a name no longer
            /// matches, GetField returns null and the first GetValue or SetValue throws.
            /// </summary>
            private static FieldInfo Field(string name) => typeof(SystemConfigs).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            /// <summary>
            /// Field initializers run before the constructor body, so path holds the original file
            /// path from before FilePath is redirected.
            /// </summary>
            private readonly object path = Field("FilePath").GetValue(null), concluded = Field("_concludedConfigs").GetValue(null);
            /// <summary>
            /// Copies the live dictionary into a new one, so the snapshot keeps its entries even if
            /// saving settings changes the live dictionary in place.
            /// </summary>
            private readonly Dictionary<SecurityItem, object> overwritten = new Dictionary<SecurityItem, object>((Dictionary<SecurityItem, object>)Field("_overwrittenConfigs").GetValue(null));

            public SettingsInSite(string root)
            {
                File = Path.Combine(root, "SecurityConfig.json");
                // From here on SystemConfigs reads and writes SecurityConfig.json in the temp
                // root, which is the file the first test parses.
                Field("FilePath").SetValue(null, File);
            }

            public string File { get; }

            /// <summary>
            /// Restores the static state captured at construction and clears the restart flag, so a
            /// pending restart from postoverwrite does not reach later tests.
            /// </summary>
            public void Dispose()
            {
                Field("FilePath").SetValue(null, path);
                Field("_overwrittenConfigs").SetValue(null, overwritten);
                Field("_concludedConfigs").SetValue(null, concluded);
                SystemConfigs.SetRestartIIS(false);
            }
        }

        /// <summary>
        /// Builds the body postoverwrite takes: each pair is a SecurityItem cast to int, paired
        /// with the new value of that item.
        /// </summary>
        private static object Items(params KeyValuePair<int, object>[] items) => new CollectionContainerModel<KeyValuePair<int, object>> { List = items.ToList() };

        [Fact]
        public void SecuritySettingsAreListedWrittenToTheSiteAndAskForARestart()
        {
            using (var site = Open())
            using (var settings = new SettingsInSite(site.Root))
            {
                var listed = JobSite.Json(site.GetFrom("api/account/getconfigs"));
                // 1024 is the LogCapacityMB the listing reports before anything is saved.
                Assert.Equal(1024, (int)listed.Single(i => (string)i["title"] == "LogCapacityMB")["value"]);

                // A number and a string are saved in one call, so the route must accept mixed
                // value types.
                var saved = site.Post("api/account/postoverwrite", Items(new KeyValuePair<int, object>((int)SecurityItem.LogCapacityMB, 2048),
                    new KeyValuePair<int, object>((int)SecurityItem.DominoWebInsightPortalUrl, "http://127.0.0.1/insight")));
                Assert.True(saved.IsSuccessStatusCode, saved.Content.ReadAsStringAsync().Result);
                // The save succeeds but carries an IISWillRestartShortly warning.
                Assert.Equal(ErrorCodes.IISWillRestartShortly, (string)JobSite.Json(saved)["warnings"][0]["code"]);

                Assert.Equal(2048, SystemConfigs.LogCapacityMb);
                Assert.Equal(2048, (int)JObject.Parse(File.ReadAllText(settings.File))["LogCapacityMB"]);
                // The flag reads true once and false on the next call, so reading it also clears
                // it.
                Assert.True((bool)JobSite.Json(site.GetFrom("api/dominoendpoint/getshouldrestartiis")));
                Assert.False((bool)JobSite.Json(site.GetFrom("api/dominoendpoint/getshouldrestartiis")));
            }
        }

        [Fact]
        public void AValueOfTheWrongTypeIsRefused()
        {
            using (var site = Open())
            using (new SettingsInSite(site.Root))
            {
                // PasswordMinChar is given the string "ten" where a number is expected.
                var saved = JobSite.Json(site.Post("api/account/postoverwrite", Items(new KeyValuePair<int, object>((int)SecurityItem.PasswordMinChar, "ten"))));

                Assert.Equal(ErrorCodes.InvalidValueForSecurityItem, (string)saved["errors"][0]["code"]);
                // The refusal leaves the in-memory value at 8.
                Assert.Equal(8, SystemConfigs.PasswordMinChar);
            }
        }

        /// <summary>
        /// Blocked IPs go to the file store, not SecurityConfig.json, so this test needs no
        /// SettingsInSite.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.7", true)]
        [InlineData("no-ip", false)]
        public void BlockedIpsAreKeptOnlyWhenTheyAreAddresses(string ip, bool kept)
        {
            using (var site = Open())
            {
                var saved = JobSite.Json(site.Post("api/common/postconfigs", new SystemConfigsModel { BlockedIpList = new List<IpViewModel> { new IpViewModel { RawIp = ip } } }));

                // An address is kept exactly when the save reports no errors.
                Assert.Equal(kept, !saved["errors"].Any());
                var listed = JobSite.Json(site.GetFrom("api/common/getconfigs"))["blockedIpList"];
                // Only a kept address appears in the listing; otherwise the list is empty.
                Assert.Equal(kept ? new[] { ip } : new string[0], listed.Select(i => (string)i["ip"]).ToArray());
            }
        }
    }
}

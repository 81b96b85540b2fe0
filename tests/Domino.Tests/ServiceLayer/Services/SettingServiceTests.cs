/*
 * Tests ISettingService.SetSettings and LoadSettings on the in-memory database. Settings builds a
 * model for one user and company from alternating key and value strings. It reuses the company id
 * as the period id and grants no permissions. Later saves are expected to overwrite earlier values
 * key by key, and one user's values must stay apart from another's. Keys that need a permission
 * must be refused without writing a PeriodSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class SettingServiceTests : IDisposable
    {
        private readonly AppServices app = new AppServices();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Keys sit at even positions and their values at the odd positions that follow. The
        /// Permissions list is empty, so every permission-guarded key is refused.
        /// </summary>
        private static SettingSetModel Settings(string userId, int companyId, params string[] keyValues) => new SettingSetModel
        {
            UserId = userId, CompanyId = companyId, PeriodId = companyId, Permissions = new List<PermissionType>(),
            Settings = Enumerable.Range(0, keyValues.Length / 2).Select(i => new SettingKeyValue { Key = keyValues[2 * i], Value = keyValues[2 * i + 1] }).ToList()
        };

        [Fact]
        public void LoadSettingsMergesUserCompanyAndPeriodSettings()
        {
            var settings = app.Get<ISettingService>();
            string user = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            var company = new Random().Next(100000, int.MaxValue);

            // The first save stores three keys for the user.
            settings.SetSettings(Settings(user, company, "Theme", "dark", "XbrlActivation", "True", "CustomReportInfo", "s1"));
            // The second save overwrites Theme and CustomReportInfo and leaves the stored
            // XbrlActivation as it is.
            settings.SetSettings(Settings(user, company, "Theme", "light", "CustomReportInfo", "s2"));
            // Another user's Theme in the same company must not appear in the first user's result.
            settings.SetSettings(Settings(other, company, "Theme", "blue"));

            // LoadSettings takes user, company and period; the same number is passed for the last
            // two, matching how Settings built the saves.
            var loaded = settings.LoadSettings(user, company, company).ToDictionary(s => s.Key, s => s.Value);

            // AutoSetComparativesForImperoStatementTb was never saved, so LoadSettings must supply
            // it itself.
            Assert.Equal(new Dictionary<string, string>
            {
                ["Theme"] = "light",
                ["XbrlActivation"] = "True",
                ["AutoSetComparativesForImperoStatementTb"] = "True",
                ["CustomReportInfo"] = "s2"
            }, loaded);
            // Three saves to the same period leave a single PeriodSetting row, not one row per
            // save.
            Assert.Single(app.Db.Set<PeriodSetting>());
        }

        [Theory]
        [InlineData("DefaultTemplateStyle", ErrorCodes.UserDoesNotHavePermissionToSetTableTemplateDefaultStyle)]
        [InlineData("DefaultMagazineStyle", ErrorCodes.UserDoesNotHavePermissionToSetMagazineDefaultStyle)]
        [InlineData("DefaultTemplatePreviewOptions", ErrorCodes.UserDoesNotHavePermissionToSetTableTemplatePreviewOptions)]
        public void GuardedPeriodSettingsNeedTheirPermission(string key, string error)
        {
            // The user holds no permissions, so each guarded key is refused with its own error
            // code.
            var result = app.Get<ISettingService>().SetSettings(Settings("u", 7, key, "True"));

            Assert.Equal(error, result.Errors.Single().Code);
            // The refusal writes nothing at period level.
            Assert.Empty(app.Db.Set<PeriodSetting>());
        }
    }
}

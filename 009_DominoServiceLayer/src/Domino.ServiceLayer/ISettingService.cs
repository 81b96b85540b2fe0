/*
 * Declares settings access at four scopes: search profiles per controller and company, user
 * settings by key, company settings, and period settings keyed by PeriodSettingKey, with a copy
 * from one period to another. LoadSettings gathers key and value pairs for one user, company and
 * period. Security items are read and updated as a list of int-keyed values.
 */
using Domino.DomainClasses;
using Domino.ViewModel;
using Domino.ViewModels;
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ServiceLayer
{
    public interface ISettingService
    {
        ReturnModel<SearchProfile> SetSearchProfile(SearchProfile profile, int companyId, string userId);
        ReturnModel<bool> DeleteSearchProfile(int profileId, int companyId);
        List<SearchProfile> GetSearchProfiles(ControllerName controllerName, int companyId);

        CommonResponse SetSettings(SettingSetModel model);
        void DeleteUserSettings(string userId, List<string> keys);

        /// <summary>
        /// Returns a list of SettingKeyValue, though only one key is requested.
        /// </summary>
        List<SettingKeyValue> GetCompanySetting(int companyId, string key);

        string GetUserSetting(string key, string userId);

        List<SettingKeyValue> LoadSettings(string userId, int companyId, int periodId);

        void WriteOldSettingsToFile();

        bool IsPeriodSetting(string key);
        List<SettingKeyValue> GetPeriodSetting(int periodId, string key);

        /// <summary>
        /// userId comes after the source and destination period ids.
        /// </summary>
        void CopyPeriodSettings(int sourcePeriodId, int destinationPeriodId, string userId);

        string GetPeriodSettingValue(int periodId, PeriodSettingKey key);
        void SetPeriodSettingValue(PeriodSettingViewModel model);

        List<SecurityItemEditModel> GetSecurityItems();
        /// <summary>
        /// Besides the CommonResponse, it hands back shouldRestartIIS through an out parameter,
        /// which the method must assign before it returns normally.
        /// </summary>
        CommonResponse UpdateSecurityItems(List<KeyValuePair<int, object>> items, out bool shouldRestartIIS);
    }
}

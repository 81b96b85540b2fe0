/*
 * Keeps three kinds of settings in separate stores. User and company settings are `UserSetting`
 * records in a file storage. Period settings are `PeriodSetting` rows saved through a unit of
 * work. Search profiles are a JSON list held in one company setting. `SetSettings` sorts incoming
 * key/value pairs into user, company and period groups by parsing each key against
 * `CompanySettingKey` and `PeriodSettingKey`. It checks period permissions before any group is
 * written. `LoadSettings` merges the three groups back into one list. Security items are read from
 * and written to `SystemConfigs`, and `WriteOldSettingsToFile` moves records from a Mongo
 * collection into the file storage.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DataLayer.Contracts;
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver;
using Domino.CommonResource.Constants;
using Domino.Utility.Helper;
using Domino.ViewModel;
using Domino.ViewModels;
using System;
using System.Data.Entity;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Each instance binds its collection, `DbSet` and file storage in the constructor, so all
    /// methods share those handles and the one unit of work.
    /// </summary>
    public class SettingService : ISettingService
    {
        /// <summary>
        /// Holds user and company settings, including the search profile JSON, under
        /// `FileStorages.UserSettings`.
        /// </summary>
        private readonly ISimpleFileStorage _simpleFileStorage;
        private readonly IMapper _mapper;
        /// <summary>
        /// Source of the Mongo context that supplies `_settings` for the file migration.
        /// </summary>
        private readonly INoSqlContext _noSqlContext;
        /// <summary>
        /// Read only by `WriteOldSettingsToFile`; no other member touches this Mongo collection.
        /// </summary>
        private IMongoCollection<SettingItem> _settings;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Period settings live here; changes to it take effect only when `_unitOfWork.Commit` is
        /// called.
        /// </summary>
        private readonly IDbSet<PeriodSetting> _periodSettings;

        public SettingService(INoSqlContext context, ISimpleFileStorage simpleFileStorage,
            IMapper mapper, IUnitOfWork uow)
        {
            _noSqlContext = context;
            _simpleFileStorage = simpleFileStorage;
            _mapper = mapper;
            _unitOfWork = uow;
            // The set comes from the same unit of work that later commits, so additions made
            // through it are saved by that `Commit`.
            _periodSettings = _unitOfWork.Set<PeriodSetting>();

            // The Mongo collection is opened from the `FileStorages.Settings` name.
            _settings = _noSqlContext.Set<SettingItem>(FileStorages.Settings);
        }

        public void WriteOldSettingsToFile()
        {
            // The migration runs only while the user settings store has not been created, so once
            // data is stored later calls return at once.
            if (_simpleFileStorage.IsDbCreated(FileStorages.UserSettings))
                return;

            // Matches every document that has a `Key` field, so documents without one are left
            // out.
            var filter = Builders<SettingItem>.Filter.Exists(x => x.Key);

            var settings = _settings.Find(filter).ToList();
            var newSettings = new List<UserSetting>();
            foreach (var setting in settings)
            {
                // These two keys become company-scoped records keyed by `CreatedByCategoryId`.
                // Every other key becomes a user-scoped record keyed by `CreatedByUserId`.
                if (setting.Key == CompanySettingKey.SearchProfiles
                    || setting.Key == CompanySettingKey.AutoSetComparativesForImperoStatementFs)
                {
                    newSettings.Add(new UserSetting()
                    {
                        Key = setting.Key.ToString(),
                        Value = setting.Value,
                        CompanyId = setting.CreatedByCategoryId
                    });
                }
                else
                {
                    newSettings.Add(new UserSetting()
                    {
                        Key = setting.Key.ToString(),
                        Value = setting.Value,
                        UserId = setting.CreatedByUserId
                    });
                }
            }

            // With no records found, `StoreData` is not called at all.
            if (newSettings.Any())
            {
                _simpleFileStorage.StoreData(FileStorages.UserSettings, newSettings);
            }
        }

        public bool IsPeriodSetting(string key)
        {
            // A key whose parse yields zero, the enum default, is treated as not being a period
            // key.
            return key.ParseEnum(default(PeriodSettingKey)) != 0;
        }

        public CommonResponse SetSettings(SettingSetModel model)
        {
            var result = new CommonResponse();

            // User settings are keys that parse to neither enum. For example, a key matching no
            // `CompanySettingKey` and no `PeriodSettingKey` name parses to zero for both and lands
            // here.
            List<SettingKeyValue> userSettings =
                model.Settings.Where(settingKeyValue
                    => settingKeyValue.Key.ParseEnum(default(CompanySettingKey)) == 0
                       &&
                       settingKeyValue.Key.ParseEnum(default(PeriodSettingKey)) == 0).ToList();
            // A key that parses to a nonzero value in both enums would appear in both the company
            // and period lists.
            List<SettingKeyValue> companySettings =
                model.Settings.Where(settingKeyValue
                    => settingKeyValue.Key.ParseEnum(default(CompanySettingKey)) != 0).ToList();
            List<SettingKeyValue> periodSettings =
                model.Settings.Where(settingKeyValue
                    => settingKeyValue.Key.ParseEnum(default(PeriodSettingKey)) != 0).ToList();

            // The permission check runs before any store is written, so a refused period key also
            // stops the user and company settings in the same request.
            if (periodSettings.Any())
            {
                // Only the first failing permission is reported; it is returned as the single
                // error.
                var error = CheckUserPermissionForPeriodSettings(periodSettings, model.Permissions);
                if (error != null)
                {
                    result.Errors.Add(error);
                    return result;
                }
            }

            #region User Settings
            if (userSettings.Any())
            {
                // Each group is written on its own. User and company writes go to the file storage
                // at once, while period writes are committed at the end of `SetSettingsForPeriod`.
                SetSettingsForUser(userSettings, model.UserId);
            }
            #endregion

            #region Company Settings
            if (companySettings.Any())
            {
                SetSettingsForCompany(companySettings, model.CompanyId);
            }
            #endregion

            #region Period Settings
            if (periodSettings.Any())
            {
                SetSettingsForPeriod(periodSettings, model);
            }
            #endregion

            return result;
        }

        private ErrorMessage CheckUserPermissionForPeriodSettings(List<SettingKeyValue> periodSettings,
            List<PermissionType> permissions)
        {
            // Keys are parsed again here because the callers pass the raw string pairs.
            var settingKeys =
                periodSettings.Select(x => x.Key.ParseEnum(default(PeriodSettingKey))).ToList();

            // The checks run in a fixed order, so a request that fails two of them gets the error
            // of the first one. Period keys other than these three need no permission.
            if (settingKeys.Contains(PeriodSettingKey.PreviewTableTemplateAfterPdfUpload)
                && !permissions.Contains(PermissionType.SetPreviewTableTemplateAfterPdfUploadSetting))
            {
                return new ErrorMessage(ErrorCodes.UserDoesNotHavePermissionToSetTableTemplateDefaultStyle);
            }
            if (settingKeys.Contains(PeriodSettingKey.PreviewMagazineAfterPdfUpload)
                && !permissions.Contains(PermissionType.SetPreviewMagazineAfterPdfUploadSetting))
            {
                return new ErrorMessage(ErrorCodes.UserDoesNotHavePermissionToSetMagazineDefaultStyle);
            }
            if (settingKeys.Contains(PeriodSettingKey.TemplatePreview)
                && !permissions.Contains(PermissionType.SetTemplatePreviewOptions))
            {
                return new ErrorMessage(ErrorCodes.UserDoesNotHavePermissionToSetTableTemplatePreviewOptions);
            }

            // Null means every gated key present is allowed.
            return null;
        }

        private void SetSettingsForUser(List<SettingKeyValue> userSettings, string userId)
        {
            // Stored settings are read once before the loop. A record created inside the loop is
            // not added to `dbSettings`, so a repeated key in the input is not found there again.
            var dbSettings = GetUserSettingsForUser(userId);
            foreach (var setting in userSettings)
            {
                var dbSetting = dbSettings.FirstOrDefault(item => item.Key == setting.Key);
                // An existing record keeps its identity and gets only a new `Value`. A missing one
                // is created with the user id and no company id.
                if (dbSetting != null)
                {
                    dbSetting.Value = setting.Value;
                    _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, dbSetting);
                }
                else
                {
                    dbSetting = new UserSetting()
                    {
                        Key = setting.Key,
                        Value = setting.Value,
                        UserId = userId
                    };
                    _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, dbSetting);
                }
            }
        }

        public void DeleteUserSettings(string userId, List<string> keys)
        {
            // The `UserId` condition limits deletion to this user's records. Company records,
            // which are created without a user id, are not matched.
            _simpleFileStorage.Delete<UserSetting>(FileStorages.UserSettings,
                x => x.UserId == userId && keys.Contains(x.Key));
        }


        public string GetUserSetting(string key, string userId)
        {
            // Returns null when the user has no such key. Company and period keys are never found
            // here because `GetUserSettingsForUser` filters them out.
            var setting = GetUserSettingsForUser(userId).FirstOrDefault(item => item.Key == key);
            return setting?.Value;
        }

        /// <summary>
        ///  Get User Setting by UserId
        /// </summary>
        private List<UserSetting> GetUserSettingsForUser(string userId)
        {
            // These names from `CompanySettingKey` are excluded from user results. The name in
            // `FileStorages.AuthorizationItemKeys` is dropped from the exclusion list, so a user
            // record with that key is still returned.
            var keys = typeof(CompanySettingKey).GetFields().Select(f => f.Name)
                .Where(key => key != FileStorages.AuthorizationItemKeys).ToList(); // exclude authorization items
            var periodSettingKeys = typeof(PeriodSettingKey).GetFields().Select(f => f.Name)
                .Where(key => key != FileStorages.AuthorizationItemKeys).ToList();

            // A user record is returned only if its key matches neither enum's field names, which
            // keeps company and period keys out of user settings.
            var userSettings = _simpleFileStorage.FindAll<UserSetting>(FileStorages.UserSettings,
                setting => setting.UserId == userId
                           && !keys.Contains(setting.Key)
                           && !periodSettingKeys.Contains(setting.Key));
            return userSettings.ToList();
        }

        private void SetSettingsForCompany(List<SettingKeyValue> companySettings, int companyId)
        {
            // This list may hold a default `AutoSetComparativesForImperoStatementTb` record that
            // was made in memory. Setting that key updates the synthesized record, and it is first
            // stored by the `AddOrUpdate` below.
            var dbSettings = GetUserSettingsForCompany(companyId);
            foreach (var setting in companySettings)
            {
                var dbSetting = dbSettings.FirstOrDefault(item => item.Key == setting.Key);

                // As with user settings, the stored list is read once, and new records carry only
                // the company id.
                if (dbSetting != null)
                {
                    dbSetting.Value = setting.Value;
                    _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, dbSetting);
                }
                else
                {
                    dbSetting = new UserSetting()
                    {
                        Key = setting.Key,
                        Value = setting.Value,
                        CompanyId = companyId
                    };
                    _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, dbSetting);
                }
            }
        }

        /// <summary>
        /// Get User Setting by CompanyId
        /// </summary>
        private List<UserSetting> GetUserSettingsForCompany(int companyId)
        {
            // Only records whose key is a `CompanySettingKey` name count as company settings; the
            // name in `AuthorizationItemKeys` is left out.
            var keys = typeof(CompanySettingKey).GetFields().Select(f => f.Name)
                .Where(key => key != FileStorages.AuthorizationItemKeys).ToList(); // exclude authorization items

            var userSettings = _simpleFileStorage.FindAll<UserSetting>(FileStorages.UserSettings,
                setting => setting.CompanyId == companyId && keys.Contains(setting.Key)).ToList();

            // When no stored record exists for this key, a default record with value `"True"` (the
            // result of `Convert.ToString(true)`) is added to the returned list. It is not written
            // to storage here.
            if (userSettings.All(setting
                => setting.Key != CompanySettingKey.AutoSetComparativesForImperoStatementTb.ToString()))
            {
                userSettings.Add(new UserSetting()
                {
                    CompanyId = companyId,
                    Key = CompanySettingKey.AutoSetComparativesForImperoStatementTb.ToString(),
                    Value = Convert.ToString(true)
                });
            }

            return userSettings;
        }


        private void SetSettingsForPeriod(List<SettingKeyValue> periodSettings, SettingSetModel settingSetModel)
        {
            // Existing rows for the period are loaded once; the keys are compared as enum values,
            // not strings.
            var dbSettings = GetPeriodSettings(settingSetModel.PeriodId);
            foreach (var setting in periodSettings)
            {
                var settingKey = setting.Key.ParseEnum(default(PeriodSettingKey));
                // Keys that parse to zero are skipped, the same rule `SetSettings` used to pick
                // them.
                if (settingKey == 0) continue;

                var dbSetting = dbSettings.FirstOrDefault(f => f.Key == settingKey);

                if (dbSetting != null)
                {
                    dbSetting.Value = setting.Value;
                    // The tracked row is marked as changed so that the single `Commit` after the
                    // loop saves its new `Value`.
                    _unitOfWork.MarkAsChanged(dbSetting);
                }
                else
                {
                    // For a new row, every field except `Key` and `Value` comes from mapping the
                    // whole request model, so the mapping decides the period and owner columns.
                    var periodSetting = _mapper.Map<PeriodSetting>(settingSetModel);
                    periodSetting.Key = settingKey;
                    periodSetting.Value = setting.Value;
                    _periodSettings.Add(periodSetting);
                }
            }

            // A single commit saves every update and insert made in the loop together.
            _unitOfWork.Commit();
        }

        public List<SettingKeyValue> LoadSettings(string userId, int companyId, int periodId)
        {
            // The list is built as user settings, then company settings, then period settings. A
            // null key in the two calls below means all settings of that kind.
            var settings = GetUserSettingsForUser(userId)
                .Select(setting => new SettingKeyValue { Key = setting.Key, Value = setting.Value }).ToList();
            settings.AddRange(GetCompanySetting(companyId, null));
            settings.AddRange(GetPeriodSetting(periodId, null));
            return settings;
        }

        public List<SettingKeyValue> GetCompanySetting(int companyId, string key)
        {
            // A null key returns every company setting, including the synthesized
            // `AutoSetComparativesForImperoStatementTb` default.
            return GetUserSettingsForCompany(companyId)
                .Where(setting => key == null || setting.Key == key)
                .Select(setting => new SettingKeyValue { Key = setting.Key, Value = setting.Value }).ToList();
        }

        public List<SettingKeyValue> GetPeriodSetting(int periodId, string key)
        {
            // A null key leaves `settingKey` null and returns all rows. A key that does not parse
            // gives zero and matches only rows stored with key zero.
            var settingKey = key?.ParseEnum(default(PeriodSettingKey));
            // The returned key is the enum's description text, not its name, so callers may get
            // keys that differ from the strings they sent to `SetSettings`.
            return GetPeriodSettings(periodId)
                .Where(setting => settingKey == null || setting.Key == settingKey)
                .Select(setting => new SettingKeyValue { Key = setting.Key.GetDescription(), Value = setting.Value }).ToList();
        }

        public void CopyPeriodSettings(int sourcePeriodId, int destinationPeriodId, string userId)
        {
            // Existing settings on the destination period are kept. The copies are added beside
            // them with the given user id and the current local time.
            foreach (var setting in GetPeriodSettings(sourcePeriodId))
            {
                _periodSettings.Add(new PeriodSetting
                {
                    PeriodId = destinationPeriodId,
                    Key = setting.Key,
                    Value = setting.Value,
                    CreatedByUserId = userId,
                    CreatedByCategoryId = setting.CreatedByCategoryId,
                    TimeCreated = DateTime.Now
                });
            }

            // The copies are saved only here, in one commit.
            _unitOfWork.Commit();
        }

        private List<PeriodSetting> GetPeriodSettings(int periodId)
        {
            var dbSettings = _periodSettings.Where(x => x.PeriodId == periodId)
                .ToList();
            return dbSettings;
        }

        public string GetPeriodSettingValue(int periodId, PeriodSettingKey key)
        {
            // Both a missing row and a row with a null value give an empty string.
            var val =
                _periodSettings.FirstOrDefault(x => x.PeriodId == periodId && x.Key == key)?
                    .Value;
            return val ?? string.Empty;
        }

        public void SetPeriodSettingValue(PeriodSettingViewModel model)
        {
            // Upserts one period setting: an existing row gets the new value, otherwise a new row
            // is mapped from the view model. Either way it is committed at once.
            var setting = _periodSettings
                .FirstOrDefault(x => x.PeriodId == model.PeriodId && x.Key == model.Key);
            if (setting != null)
            {
                setting.Value = model.Value;
                _unitOfWork.MarkAsChanged(setting);
            }
            else
            {
                var dbSetting = _mapper.Map<PeriodSetting>(model);
                _periodSettings.Add(dbSetting);
            }

            _unitOfWork.Commit();
        }

        public ReturnModel<SearchProfile> SetSearchProfile(SearchProfile profile, int companyId, string userId)
        {
            var res = new ReturnModel<SearchProfile>();

            // All search profiles of a company share one `SearchProfiles` record whose `Value` is
            // a JSON list.
            var settings = GetUserSettingsForCompany(companyId);
            var usr = settings.FirstOrDefault(x => x.Key.ParseEnum<CompanySettingKey>() == CompanySettingKey.SearchProfiles);
            if (usr == null)
            {
                // The first profile of a company starts a new record, and `CreateProfileSetting`
                // forces its id to 1.
                usr = CreateProfileSetting(profile, companyId);
            }
            else
            {
                var dbProfiles = usr.Value.ListFromJson<SearchProfile>();
                // A nonzero id replaces the stored profile with that id. If none matches, `Remove`
                // is passed null, the list is unchanged and the profile is appended with its given
                // id.
                if (profile.Id != 0)
                {
                    var dbProfile = dbProfiles.FirstOrDefault(x => x.Id == profile.Id);
                    dbProfiles.Remove(dbProfile);
                    dbProfiles.Add(profile);
                }
                else
                {
                    var dbProfilesForController = dbProfiles.Where(x => x.ControllerName == profile.ControllerName).ToList();
                    // The limit of 10 is counted per controller and applies only when adding a new
                    // profile, not when replacing one.
                    if (dbProfilesForController.Count >= 10)
                    {
                        res.Errors.Add(new ErrorMessage()
                        {
                            Code = ErrorCodes.UnableToSaveMoreProfiles
                        });
                        return res;
                    }
                    // New ids are one more than the highest stored id. For example, stored ids 1,
                    // 2 and 5 give 6, and an empty list gives 1.
                    profile.Id = dbProfiles.Any() ? dbProfiles.Max(x => x.Id) + 1 : 1;
                    dbProfiles.Add(profile);
                }

                usr.Value = dbProfiles.ListToJson();
            }
            // The whole JSON list is written back as one record, whether it was created or
            // updated.
            _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, usr);
            res.Model = profile;
            return res;
        }

        public ReturnModel<bool> DeleteSearchProfile(int profileId, int companyId)
        {
            var res = new ReturnModel<bool>();
            var settings = GetUserSettingsForCompany(companyId);
            var usr = settings.FirstOrDefault(x => x.Key.ParseEnum<CompanySettingKey>() == CompanySettingKey.SearchProfiles);
            // An error is reported only when the company has no profile record at all.
            if (usr == null)
            {
                res.Errors.Add(new ErrorMessage()
                {
                    Code = ErrorCodes.RecordNotFound
                });
                return res;
            }

            var dbProfiles = usr.Value.ListFromJson<SearchProfile>();
            // An id that is not in the list removes nothing, and the call still returns `true`.
            dbProfiles.RemoveAll(x => x.Id == profileId);
            usr.Value = dbProfiles.ListToJson();
            _simpleFileStorage.AddOrUpdate(FileStorages.UserSettings, usr);
            res.Model = true;
            return res;
        }

        public List<SearchProfile> GetSearchProfiles(ControllerName controllerName, int companyId)
        {
            var settings = GetUserSettingsForCompany(companyId);
            var usr = settings.FirstOrDefault(x => x.Key.ParseEnum<CompanySettingKey>() == CompanySettingKey.SearchProfiles);
            if (usr != null)
            {
                var dbProfiles = usr.Value.ListFromJson<SearchProfile>();
                // Profiles for other controllers are filtered out; a company with no profile
                // record gets an empty list.
                return dbProfiles.Where(x => x.ControllerName == controllerName).ToList();
            }

            return new List<SearchProfile>();
        }

        private UserSetting CreateProfileSetting(SearchProfile profile, int companyId)
        {
            profile.Id = 1;
            var usrSetting = new UserSetting
            {
                CompanyId = companyId,
                Key = CompanySettingKey.SearchProfiles.ToString(),
                Value = new List<SearchProfile>() { profile }.ListToJson()
            };
            return usrSetting;
        }

        public List<SecurityItemEditModel> GetSecurityItems()
        {
            List<SecurityItemEditModel> SecurityItems = new List<SecurityItemEditModel>();
            // `Distinct` removes repeated enum values before items are built.
            var items = EnumExtensions.GetValues<Domino.CommonResource.Enums.SecurityItem>().Distinct();
            foreach (var item in items)
            {
                var attr = item.GetResourceField();
                // Enum members without a resource field are not returned.
                if (attr != null)
                {
                    SecurityItemEditModel model = new SecurityItemEditModel
                    {
                        Id = Convert.ToInt32(item),
                        Title = item.GetDescription(),
                        Description = attr.FaName,
                        Value = SystemConfigs.GetSecurityItemValue((SecurityItem)item),
                        GroupName = attr.Group,
                        DataType = attr.DataType
                    };
                    SecurityItems.Add(model);
                }
            }
            return SecurityItems;
        }

        public CommonResponse UpdateSecurityItems(List<KeyValuePair<int, object>> updateItems, out bool shouldRestartIIS)
        {
            shouldRestartIIS = false;
            var res = new CommonResponse();

            List<KeyValuePair<SecurityItem, object>> ItemsToRestart = new List<KeyValuePair<SecurityItem, object>>();
            // The loop walks the enum, not the input, so input keys matching no `SecurityItem`
            // value are ignored.
            var items = Domino.Utility.Extensions.EnumExtensions.GetValues<Domino.CommonResource.Enums.SecurityItem>().Distinct();
            foreach (Domino.CommonResource.Enums.SecurityItem binderType in items)
            {
                // When no entry matches, `FirstOrDefault` returns a default pair whose `Value` is
                // null, so missing items and items sent with a null value are both skipped.
                var updateItem = updateItems.FirstOrDefault(x => x.Key == (int)binderType);
                if (updateItem.Value == null) continue;

                var dataType = binderType.GetResourceField().DataType;
                switch (dataType)
                {
                    case Domino.CommonResource.Enums.TableEnums.DataType.String:
                        // `ExternalClient` is accepted only if its value is one of the constants
                        // declared on `Clients`.
                        if (binderType == SecurityItem.ExternalClient &&
                            !typeof(Clients).GetConstantValues().Contains(updateItem.Value))
                        {
                            res.Errors.Add(new ErrorMessage(ErrorCodes.InvalidValueForSecurityItem,   // value was not correct type
                                                new KeyValuePair() { Key = ErrorCodes.Variables.Key, Value = binderType.ToString() }));
                        }

                        else if (updateItem.Value.ToString() != Convert.ToString(SystemConfigs.GetSecurityItemValue(binderType))) // only add value if it has changed
                        {
                            ItemsToRestart.Add(new KeyValuePair<SecurityItem, object>(binderType, updateItem.Value));
                        }
                        break;
                    case Domino.CommonResource.Enums.TableEnums.DataType.Int:
                        // Int and bool items must parse from the value's string form. A parse
                        // failure adds an error and the loop goes on with the next item.
                        if (!Int32.TryParse(updateItem.Value.ToString(), out int parseValue))
                            res.Errors.Add(new ErrorMessage(ErrorCodes.InvalidValueForSecurityItem,   // value was not correct type
                                                new KeyValuePair() { Key = ErrorCodes.Variables.Key, Value = binderType.ToString() }));
                        else
                        {
                            if (parseValue != Convert.ToInt32(SystemConfigs.GetSecurityItemValue(binderType)))  // only add value if it has changed
                                ItemsToRestart.Add(new KeyValuePair<SecurityItem, object>(binderType, parseValue));
                        }
                        break;
                    case Domino.CommonResource.Enums.TableEnums.DataType.Bool:
                        if (!Boolean.TryParse(updateItem.Value.ToString(), out bool parseBool))
                            res.Errors.Add(new ErrorMessage(ErrorCodes.InvalidValueForSecurityItem,   // value was not correct type
                                                new KeyValuePair() { Key = ErrorCodes.Variables.Key, Value = binderType.ToString() }));
                        else
                        {
                            if (parseBool != Convert.ToBoolean(SystemConfigs.GetSecurityItemValue(binderType)))  // only add value if it has changed
                                ItemsToRestart.Add(new KeyValuePair<SecurityItem, object>(binderType, parseBool));
                        }
                        break;
                    default:
                        break;
                }
            }
            // Only a change to `DominoWebInsightPortalUrl` sets the restart flag and adds a
            // warning; other changes are written without one.
            if (ItemsToRestart.FirstOrDefault(x => x.Key == SecurityItem.DominoWebInsightPortalUrl).Value != null) // check if value has changed
            {
                shouldRestartIIS = true;
                res.Warnings.Add(new ErrorMessage(ErrorCodes.IISWillRestartShortly));   // warn user that the reset of the server will happen
            }
            // Valid changed items are written even when other items produced errors in `res`, and
            // the call is made even when the list is empty.
            SystemConfigs.OverwriteConfigs(ItemsToRestart);
            return res;
        }
    }
}

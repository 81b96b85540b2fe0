/*
 * Rebuilds a signed-in user's token from current database state and also runs several small
 * file-backed administrative tasks. RefreshToken copies the old token's parts into a fresh
 * TokenData, refreshes the user, period, company and mapping parts in a fixed order, recomputes
 * permissions, and hands the result to the token service. Saved-download records, the
 * administrative log model and the blocked-IP list live in file storage rather than the database.
 * The log-capacity and log-exception methods are meant to be called in sequence: check, decide
 * whether to report, send mail to admins, then record what was reported.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using AutoMapper;
using Domino.CommonResource;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.FileIO.Html;
using Domino.FileIO.Utility;
using Domino.FileStorage.Storage;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Stateless apart from injected services; every DbSet below comes from the same unit of work,
    /// so changes marked and committed here go through that one context.
    /// </summary>
    public class CommonService : ICommonService
    {
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _uow;
        private readonly ITokenService _tokenHandler;
        private readonly IActionLogService _actionLogService;
        /// <summary>
        /// Sets are fetched once in the constructor and reused by the token-refresh and lookup
        /// methods.
        /// </summary>
        private readonly IDbSet<User> _userDbSet;
        private readonly IDbSet<Access> _accessDbSet;
        private readonly IDbSet<UserAccess> _userAccessDbSet;
        private readonly IDbSet<Period> _periodDbSet;
        private readonly IDbSet<AdjustmentItem> _adjustmentItemDbSet;
        private readonly ICompanyService _companyService;
        private readonly ISimpleFileStorage _simpleFileStorage;
        private readonly ICacheableFileStorage _cacheableFileStorage;

        public CommonService(IMapper mapper, IUnitOfWork uow, ITokenService tokenHandler, IActionLogService actionLogService, ICompanyService companyService, ISimpleFileStorage simpleFileStorage, ICacheableFileStorage cacheableFileStorage)
        {
            _uow = uow;
            _mapper = mapper;
            _tokenHandler = tokenHandler;
            _companyService = companyService;
            _simpleFileStorage = simpleFileStorage;
            _cacheableFileStorage = cacheableFileStorage;
            _actionLogService = actionLogService;
            _userDbSet = _uow.Set<User>();
            _accessDbSet = _uow.Set<Access>();
            _userAccessDbSet = _uow.Set<UserAccess>();
            _periodDbSet = _uow.Set<Period>();
            _adjustmentItemDbSet = _uow.Set<AdjustmentItem>();
        }

        /// <summary>
        /// A null tokenPartsToRefresh refreshes every part; otherwise only the listed parts are
        /// reloaded. Permissions are recomputed on every call, whichever parts are listed.
        /// </summary>
        public TokenViewModel RefreshToken(TokenData oldToken, List<TokenPart> tokenPartsToRefresh = null)
        {
            // Only these four parts are carried over; the refresh steps below replace them on this
            // new instance as needed.
            var tokenData = new TokenData
            {
                User = oldToken.User,
                Company = oldToken.Company,
                Period = oldToken.Period,
                NetworkIp = oldToken.NetworkIp
            };
            
            // The returned code is the last non-null error from the refresh steps, or null when
            // every step succeeded.
            var errorCode = tokenPartsToRefresh == null
                                ? RefreshMainTokenParts(tokenData)
                                : RefreshMainTokenPartsExcept(tokenData, tokenPartsToRefresh);
            var currentPermissions = RefreshPermissionTokenPart(tokenData);
            var tokenRequest = new TokenRequest
            {
                TokenData = tokenData,
                UserId = tokenData.User.UserId,
                UserName = tokenData.User.UserName,
                CompanyId = tokenData.Company.Id,
                PeriodId = tokenData.Period?.Id ?? 0,
                Permissions = currentPermissions,
                ErrorCode = errorCode,
                NetworkIp = tokenData.NetworkIp
            };
            
            tokenRequest.FillMiniTokenData();
            var newToken = _tokenHandler.GenerateToken(tokenRequest);

            var config = SystemConfigs.GetSecurityConfigs().SystemConfigsToClass<Config>();
            var tokenViewModel = new TokenViewModel(TokenProvider.GetDistributedMiniToken(newToken.Item2),
                                                    _mapper.Map<TokenDataViewModel>(tokenRequest.TokenData), config,
                                                    currentPermissions);
            var lastSuccessfulLogin = GetLastSuccessfulLogin(tokenRequest.UserId);
            // When the action log has no previous login for this user, the current time is shown
            // instead.
            tokenViewModel.LastSuccessfulLogin = lastSuccessfulLogin ?? DateTime.Now;
            return tokenViewModel;
        }

        private DateTime? GetLastSuccessfulLogin(string userId)
        {
            return _actionLogService.GetLastLoginDate(userId);
        }

        /// <summary>
        /// Order matters. The user is loaded first because later steps read tokenData.User.UserId.
        /// The period comes before the company because the company lookup uses
        /// Period.ReferencePeriod. Mapping needs both the refreshed period and the refreshed
        /// company.
        /// </summary>
        private CustomHttpStatusCodes? RefreshMainTokenParts(TokenData tokenData)
        {
            CustomHttpStatusCodes? errorCode = null;

            errorCode = RefreshUserTokenPart(tokenData);

            // The "?? errorCode" form keeps an earlier error when this step succeeds; a later
            // non-null error replaces it.
            errorCode = RefreshPeriodTokenPart(tokenData) ?? errorCode;

            RefreshCompanyTokenPart(tokenData);

            if (tokenData.Period != null)
            {
                errorCode = RefreshMappingTokenPart(tokenData) ?? errorCode;
            }

            return errorCode;
        }

        /// <summary>
        /// Refreshes only the listed parts. Company also reloads period and mapping, and Period
        /// also reloads mapping. Mapping on its own re-checks the mapping against the period and
        /// company already in the token. Listing both Company and Period reloads the period twice.
        /// </summary>
        private CustomHttpStatusCodes? RefreshMainTokenPartsExcept(TokenData tokenData, List<TokenPart> tokenPartsToRefresh)
        {
            CustomHttpStatusCodes? errorCode = null;

            if (tokenPartsToRefresh.Contains(TokenPart.User))
            {
                errorCode = RefreshUserTokenPart(tokenData);
            }

            if (tokenPartsToRefresh.Contains(TokenPart.Company))
            {
                errorCode = RefreshPeriodTokenPart(tokenData) ?? errorCode;
                RefreshCompanyTokenPart(tokenData);

                if (tokenData.Period != null)
                {
                    errorCode = RefreshMappingTokenPart(tokenData) ?? errorCode;
                }
            }

            if (tokenPartsToRefresh.Contains(TokenPart.Period))
            {
                errorCode = RefreshPeriodTokenPart(tokenData) ?? errorCode;

                if (tokenData.Period != null)
                {
                    errorCode = RefreshMappingTokenPart(tokenData) ?? errorCode;
                }
            }

            if (tokenPartsToRefresh.Contains(TokenPart.Mapping))
            {
                errorCode = RefreshMappingTokenPart(tokenData) ?? errorCode;
            }
            
            return errorCode;
        }

        /// <summary>
        /// Replaces the token's user with a fresh mapping of the database row. A changed user name
        /// is reported as an error code rather than thrown.
        /// </summary>
        private CustomHttpStatusCodes? RefreshUserTokenPart(TokenData tokenData)
        {
            CustomHttpStatusCodes? errorCode = null;
            var user = _userDbSet.FirstOrDefault(c => c.Id == tokenData.User.UserId);
            if (user != null && user.UserName != tokenData.User.UserName)
            {
                errorCode = CustomHttpStatusCodes.UserNameHasChanged;
            }
            tokenData.User = _mapper.Map<TokenUserInfo>(user);
            return errorCode;
        }

        /// <summary>
        /// Takes the company from the user's stored ActiveCompanyId, not from the token. The
        /// company's name and parent are resolved as of the current period's reference period, if
        /// there is one.
        /// </summary>
        private void RefreshCompanyTokenPart(TokenData tokenData)
        {
            var activeCompanyId = _userDbSet.FirstOrDefault(c => c.Id == tokenData.User.UserId).ActiveCompanyId;
            tokenData.Company = GetCurrentCompanyForUser(activeCompanyId, tokenData.Period?.ReferencePeriod);
        }

        /// <summary>
        /// Resolves the period for the user's active company and writes it back into the user's
        /// active-period list, committing immediately. Example: with active company 7 and
        /// ActivePeriodsList containing {CompanyId 7, PeriodId 12}, period 12 is tried first,
        /// provided it is approved and not archived.
        /// </summary>
        private CustomHttpStatusCodes? RefreshPeriodTokenPart(TokenData tokenData)
        {
            var user = _userDbSet.FirstOrDefault(c => c.Id == tokenData.User.UserId);
            var activePeriods = user.ActivePeriodsList;
            var activePeriodId = activePeriods
                                .FirstOrDefault(c => c.CompanyId == user.ActiveCompanyId)
                                ?.PeriodId ?? 0;
            var period = GetCurrentPeriodForUser(tokenData.User.UserId, user.ActiveCompanyId, activePeriodId, activePeriods);
            tokenData.Period = period;

            // With no usable period the token still gets issued, but Period is null and the caller
            // receives NoValidPeriodYet.
            if (period == null)
            {
                return CustomHttpStatusCodes.NoValidPeriodYet;
            }

            user.AddActivePeriod(new ActivePeriod { CompanyId = user.ActiveCompanyId, PeriodId = period.Id });
            _uow.MarkAsChanged(user);
            _uow.Commit();
            return null;
        }

        /// <summary>
        /// Only branch companies with a period are checked. For holding companies, or when there is
        /// no period, this returns null and leaves MappingEnabled unchanged.
        /// </summary>
        public CustomHttpStatusCodes? RefreshMappingTokenPart(TokenData tokenData)
        {
            CustomHttpStatusCodes? errorCode = null;
            if (tokenData.Period != null && tokenData.Company.CompanyType == CompanyType.Branch)
            {
                var mappingEnabled = GetMappingEnabled(tokenData.Company.Id, tokenData.Period.Id);
                if (!mappingEnabled)
                {
                    errorCode = CustomHttpStatusCodes.MappingNotComplete;
                }

                tokenData.Company.MappingEnabled = mappingEnabled;
            }

            return errorCode;
        }

        /// <summary>
        /// System admins get every administrative permission regardless of company. Other users get
        /// the merged permissions of their accesses in the token's company.
        /// </summary>
        public List<PermissionType> RefreshPermissionTokenPart(TokenData tokenData)
        {
            return tokenData.User.IsSystemAdmin() ? GetAllAdministrativePermissions() : GetUserCompanyAndTypeMergedPermissions(tokenData.User.UserId, tokenData.Company.Id,
                                                                                                   tokenData.Company.CompanyType);
        }

        /// <summary>
        /// Grants are scoped per company. A holding company excludes Branch-type accesses and any
        /// other company type excludes Holding-type accesses, so custom accesses count in both
        /// cases. Duplicate permission types from overlapping accesses are removed.
        /// </summary>
        private List<PermissionType> GetUserCompanyAndTypeMergedPermissions(string userId, int companyId, CompanyType companyType)
        {
            //permissions by user
            var userAccesses = _userAccessDbSet.AsNoTracking().Where(c => c.UserId == userId && c.CompanyId == companyId).ToList();

            var accessIdList = userAccesses.Select(c => c.AccessId).ToList();

            //get permissions
            List<AccessPermission> accessPermissionList;
            if (companyType == CompanyType.Holding)
            {
                accessPermissionList =
                    _accessDbSet.Where(e => accessIdList.Contains(e.Id) && (int)e.AccessType != (int) AccessType.Branch)
                                .SelectMany(e => e.Permissions)
                                .ToList(); //get holding and custom accesses
            }
            else
            {
                accessPermissionList =
                    _accessDbSet.Where(e => accessIdList.Contains(e.Id) && (int)e.AccessType != (int) AccessType.Holding)
                                .SelectMany(e => e.Permissions)
                                .ToList(); //get branch and custom accesses
            }

            return accessPermissionList.Select(c => c.PermissionType).Distinct().ToList();
        }

        /// <summary>
        /// Collects every PermissionType member marked with AdministrativePermission. Enum members
        /// are static fields, so the argument passed to GetValue is ignored.
        /// </summary>
        private List<PermissionType> GetAllAdministrativePermissions()
        {
            return EnumExtensions.GetFieldsByAttribute<PermissionType, AdministrativePermission>()
                                 .Select(fieldInfo => (PermissionType) fieldInfo.GetValue(fieldInfo)).ToList();
        }
        /// <summary>
        /// Resolution order: the given activePeriodId; if that is 0, the user's stored entry for
        /// this company; then the most recently created approved, unarchived period created by the
        /// company. Only the final fallback is persisted here, through SetActivePeriod. Returns
        /// null when the company has no approved, unarchived period.
        /// </summary>
        public TokenPeriodInfo GetCurrentPeriodForUser(string userId, int activeCompanyId, int activePeriodId, List<ActivePeriod> periods)
        {
            if (activePeriodId == 0 && periods != null && periods.Count > 0)
            {
                var firstOrDefault = periods.FirstOrDefault(c => c.CompanyId == activeCompanyId);
                if (firstOrDefault != null)
                {
                    activePeriodId = firstOrDefault.PeriodId;
                }
            }
            if (activePeriodId != 0)
            {
                // A stored id still has to point at an approved, unarchived period. Otherwise the
                // code falls through to the newest-period fallback.
                var period = _periodDbSet.FirstOrDefault(e => e.Id == activePeriodId && (int)e.StateType == (int)StateType.Approved && e.Archived == false);
                if (period != null && period.Id != 0)
                {
                    return _mapper.Map<TokenPeriodInfo>(period);
                }
            }
            var periodsList = _periodDbSet.Where(e => e.CreatedByCategoryId == activeCompanyId && (int)e.StateType == (int)StateType.Approved && e.Archived == false);
            var result = periodsList.OrderByDescending(e => e.TimeCreated).FirstOrDefault();
            if (result != null)
            {
                // Commits at once, so a fallback choice is remembered even if the caller never
                // commits.
                SetActivePeriod(userId, new ActivePeriod { CompanyId = activeCompanyId, PeriodId = result.Id });
            }
           
            return result == null ? null : _mapper.Map<TokenPeriodInfo>(result);
        }

        /// <summary>
        /// Also switches the user's active company to the period's company before committing.
        /// </summary>
        public void SetActivePeriod(string userId, ActivePeriod activePeriod)
        {
            var user = _userDbSet.Find(userId);
            user.ActiveCompanyId = activePeriod.CompanyId;
            user.AddActivePeriod(activePeriod);
            _uow.MarkAsChanged(user);
            _uow.Commit();
        }

        /// <summary>
        /// Unlike GetCurrentPeriodForUser, this ignores approval and archive state and only checks
        /// ownership through CreatedByCategoryId. Example: for company 5, a selected period owned
        /// by company 3 is skipped, then the stored entry for company 5 is tried, then the newest
        /// period of company 5. Returns 0 when there is none.
        /// </summary>
        public int GetCurrentPeriodIdForUser(int companyId, int selectedPeriodId, List<ActivePeriod> activePeriods)
        {
            var selectedPeriod = _periodDbSet.Find(selectedPeriodId);
            if (selectedPeriod != null && selectedPeriod.CreatedByCategoryId == companyId)
            {
                return selectedPeriodId;
            }

            var foundPeriod = activePeriods.FirstOrDefault(c => c.CompanyId == companyId);
            // The stored period is reloaded so that an entry pointing at a deleted or re-owned
            // period is rejected.
            if (foundPeriod != null && _periodDbSet.Find(foundPeriod.PeriodId)?.CreatedByCategoryId == companyId)
            {
                return foundPeriod.PeriodId;
            }

            var periodsList = _periodDbSet.AsNoTracking().Where(e => e.CreatedByCategoryId == companyId);
            return periodsList.OrderByDescending(e => e.TimeCreated).FirstOrDefault()?.Id ?? 0;
        }

        /// <summary>
        /// Flattens the company service's view model into the token's company part, resolved as of
        /// referencePeriodId.
        /// </summary>
        public TokenCompanyInfo GetCurrentCompanyForUser(int activeCompanyId, int? referencePeriodId)
        {
            var companyViewModel = _companyService.Get(activeCompanyId, referencePeriodId);

            var tokenCompanyInfo = new TokenCompanyInfo
            {
                Id = companyViewModel.Id,
                CompanyType = companyViewModel.CompanyType,
                IsRoot = companyViewModel.IsRoot,
                Name = companyViewModel.Name,
                RootId = companyViewModel.RootId,
                State = companyViewModel.StateType,
                LogoUrl = companyViewModel.LogoUrl
            };

            // A logo URL whose file is missing under the site root is dropped, so clients don't
            // get a broken image link.
            if (!string.IsNullOrEmpty(tokenCompanyInfo.LogoUrl) && !File.Exists(HostingEnvironment.MapPath("~/" + tokenCompanyInfo.LogoUrl)))
                tokenCompanyInfo.LogoUrl = null;

            // Root companies have an empty parent name. For others, ParentId must have a value and
            // the parent is fetched with the same reference period.
            tokenCompanyInfo.Parent = tokenCompanyInfo.IsRoot
                                          ? string.Empty
                                          : _companyService.Get(companyViewModel.ParentId.Value, referencePeriodId)
                                                           .Name;

            return tokenCompanyInfo;
        }

        /// <summary>
        /// Runs the tree-check stored procedure in Connection mode and keeps the row whose
        /// FirstItem equals the period id. Mapping counts as enabled only when that row exists and
        /// its SecondItem is greater than zero.
        /// </summary>
        private bool GetMappingEnabled(int tree2Id, int period1Id)
        {
            var valueConnection = _uow.CallProcedure<ValueConnection>(Domino.DataLayer.Constants.SqlStoreProcedures.SpChecksOnTree,
                                                                      new SpChecksOnTreeInput
                                                                      {
                                                                          CheckType = TreeCheckType.Connection,
                                                                          PeriodId = period1Id,
                                                                          CompanyId = tree2Id
                                                                      },
                                                                      false)
                                      .FirstOrDefault(e => e.FirstItem == period1Id);

            var mappingEnabled = valueConnection != null && valueConnection.SecondItem > 0;
            return mappingEnabled;
        }

        /// <summary>
        /// Registers a file path under a new 5-character code and returns that code, which later
        /// identifies the file for download. Codes are regenerated until one is not already in
        /// storage.
        /// </summary>
        public string SaveFilePath(string path, FileType fileType, bool shouldKeep = false)
        {
            var saveFile = new SavedFileModel
            {
                FileType = fileType,
                Path = path,
                DateTime = DateTime.Now,
                ShouldKeep = shouldKeep
            };
            do
            {
                saveFile.Code = RandomGenerator.GenerateRandomString(5);
            } while (_simpleFileStorage.Any<SavedFileModel>(Consts.SaveFileFolderName, x => x.Code == saveFile.Code, String.Empty));

            return _simpleFileStorage.AddOrUpdate(Consts.SaveFileFolderName, saveFile).Code;
        }

        /// <summary>
        /// When DeleteFileAfterDownload is on, a record is returned only if it is marked ShouldKeep
        /// or not yet downloaded. Together with MarkDownloadedFile, this makes ordinary saved files
        /// downloadable once.
        /// </summary>
        public SavedFileModel GetFilePathToDownload(string code)
        {
            return SystemConfigs.DeleteFileAfterDownload ? 
                _simpleFileStorage.Find<SavedFileModel>(Consts.SaveFileFolderName, x => x.Code == code && (x.ShouldKeep || !x.Downloaded), string.Empty)
                : _simpleFileStorage.Find<SavedFileModel>(Consts.SaveFileFolderName, x => x.Code == code, string.Empty);
        }

        /// <summary>
        /// Looks up by code without the download-once filter.
        /// </summary>
        public SavedFileModel GetFilePath(string code)
        {
            return _simpleFileStorage.Find<SavedFileModel>(Consts.SaveFileFolderName, x => x.Code == code, string.Empty);
        }

        /// <summary>
        /// Does nothing when DeleteFileAfterDownload is off or the code is unknown.
        /// </summary>
        public void MarkDownloadedFile(string code)
        {
            if (!SystemConfigs.DeleteFileAfterDownload) return;
            var file = _simpleFileStorage.Find<SavedFileModel>(Consts.SaveFileFolderName, x => x.Code == code, string.Empty);
            if (file == null) return;
            file.Downloaded = true;
            _simpleFileStorage.AddOrUpdate(Consts.SaveFileFolderName, file, string.Empty);
        }

        /// <summary>
        /// Removes saved files that are not marked ShouldKeep and were saved 118 minutes ago or
        /// earlier. Example: at 12:00 the cutoff is 10:02. Storage records are deleted before the
        /// physical files. Any exception is logged and swallowed, which also ends the remaining
        /// file deletions.
        /// </summary>
        public void DeleteOldFiles()
        {
            try
            {
                var hours = DateTime.Now.AddHours(-1);
                var oneMinuteBeforeNextHour = hours.AddMinutes(-58);
                var files =
                    _simpleFileStorage
                       .FindAll<SavedFileModel>(Consts.SaveFileFolderName,
                                                x => !x.ShouldKeep && x.DateTime <= oneMinuteBeforeNextHour, string.Empty)
                       .ToList();

                var urLs = files.Select(x => x.Path).ToList();
                var ids = files.Select(x => x.Id).ToList();

                _simpleFileStorage.Delete<SavedFileModel>(Consts.SaveFileFolderName, x => ids.Contains(x.Id),
                                                          string.Empty);

                foreach (var path in urLs)
                {
                    FileUtility.Delete(path);
                }
            }
            catch (Exception e)
            {
                Logger.WriteEntry("Error on Deleting Saved Files", e.Message + "*****" + e.StackTrace);
            }
        }

        /// <summary>
        /// Reports how much of the configured log capacity (LogCapacityMb) the log and mail folders
        /// use, as a percentage.
        /// </summary>
        public double GetUsedLogCapacity()
        {
            var usedPercentage = FileUtility.GetUsedSpaceOfFolders(
                (new List<string> { Consts.AdministrativeLogsPath, Consts.AdministrativeMailsPath }), true,
                SystemConfigs.LogCapacityMb);
            return usedPercentage;
        }

        /// <summary>
        /// Stores the measurement in the single administrative record, id 1, creating it if absent.
        /// The reported value is clamped: below 70 becomes 0, 100 or more becomes 100, and anything
        /// between is kept. So 50 gives 0, 85 gives 85 and 120 gives 100.
        /// </summary>
        public void SetUsedLogCapacity(double usedCapacity)
        {
            var logModel = GetAdministrativeModel() ?? new AdministrativeLogModel { Id = 1 };
            logModel.UsedLogCapacityPercentage = usedCapacity;
            logModel.CheckLogCapacityDateTime = DateTime.Now;
            logModel.LastReportedLogCapacityPercentage = usedCapacity < 70 ? 0 : usedCapacity >= 100 ? 100 : usedCapacity;
            _simpleFileStorage.AddOrUpdate(Consts.AdministrativeFileFolderName, logModel);
        }

        /// <summary>
        /// Returns 0 when no measurement has been stored yet.
        /// </summary>
        public double GetLastUsedLogCapacity()
        {
            var logModel = GetAdministrativeModel();
            if (logModel == null) return 0;
            return logModel.UsedLogCapacityPercentage;
        }

        /// <summary>
        /// Sends one warning mail per admin and returns the send result keyed by admin id;
        /// duplicate admin ids make Dictionary.Add throw. The same model is reused, with only Name
        /// changing per recipient.
        /// </summary>
        public Dictionary<string, bool> SendLogCapacityWarningEmailToAdmins(List<User> admins, double usedCapacityPercentage)
        {
            var result = new Dictionary<string, bool>();
            var model = new LogCapacityWarningEmailModel
            {
                LogCapacity = SystemConfigs.LogCapacityMb,
                UsedCapacityPercentage = usedCapacityPercentage
            };
            foreach (var admin in admins)
            {
                model.Name = admin.FullName;
                var body = Html.CreateLogCapacityWarningEmail(model);
                var resultMail = EmailHandler.SendEmail(admin.Email, "هشدار حجم گزارشات سیستمی", body);
                result.Add(admin.Id, resultMail);
            }

            return result;
        }

        /// <summary>
        /// Sends results are not collected, so failures go unreported to the caller.
        /// </summary>
        public void SendNewSSOUserNotificationEmailToAdmins(List<User> admins, string userName)
        {
            var model = new SSOEmailViewModel();
            foreach (var admin in admins)
            {
                model.AdminFullName = admin.FullName;
                model.SSOUserUsername = userName;
                var body = Html.CreateHtmlSSOEmailTemplate(model);
                EmailHandler.SendEmail(admin.Email, "ثبت‌نام کاربر جدید سامانه بودجه، سامانه اصلی", body);
            }
        }

        /// <summary>
        /// Report when an exception type is recorded and either nothing has been reported yet, the
        /// type differs from the last reported one, or the same type occurred after the last
        /// report. Example: type A at 10:00, last reported A at 09:00, gives true; reported at
        /// 11:00 gives false.
        /// </summary>
        public bool ShouldReportLogError()
        {
            var logModel = GetAdministrativeModel() ?? new AdministrativeLogModel { Id = 1 };
            if (logModel.LogExceptionType == null)
            {
                return false;
            }
            if (logModel.LogExceptionType != null && logModel.LastReportedLogExceptionType == null)
            {
                return true;
            }
            if (logModel.LogExceptionType != logModel.LastReportedLogExceptionType)
            {
                return true;
            }

            var exceptionDate = logModel.LogExceptionDateTime;
            var lastReportedDate = logModel.LastReportedLogExceptionDateTime;
            if (exceptionDate != null && lastReportedDate != null)
            {
                return exceptionDate > lastReportedDate;
            }

            return false;
        }

        /// <summary>
        /// Returns null when no exception type is recorded. A recorded type is expected to come
        /// with LogExceptionDateTime set.
        /// </summary>
        public LogExceptionEmailModel GetLogExceptionEmailModel()
        {
            var logModel = GetAdministrativeModel();
            if (logModel.LogExceptionType == null)
            {
                return null;
            }
            return new LogExceptionEmailModel
            {
                ExceptionType = logModel.LogExceptionType.Value,
                DateTime = logModel.LogExceptionDateTime.Value,
                Description = logModel.LogExceptionType.GetDescription()
            };
        }

        /// <summary>
        /// A null model yields an empty result and sends nothing; otherwise this behaves like the
        /// capacity warning, keyed by admin id.
        /// </summary>
        public Dictionary<string, bool> SendLogExceptionWarningEmailToAdmins(List<User> admins, LogExceptionEmailModel model)
        {
            var result = new Dictionary<string, bool>();
            if (model == null)
            {
                return result;
            }
            foreach (var admin in admins)
            {
                model.Name = admin.FullName;
                var body = Html.CreateLogExceptionEmail(model);
                var resultMail = EmailHandler.SendEmail(admin.Email, "هشدار استثنا ‌در گزارشات سیستمی", body);
                result.Add(admin.Id, resultMail);
            }

            return result;
        }

        /// <summary>
        /// Records the reported type and the current time, so ShouldReportLogError stays false
        /// until a new type or a later exception appears.
        /// </summary>
        public void SetReportLogException(LogExceptionEmailModel model)
        {
            var logModel = GetAdministrativeModel();
            logModel.LastReportedLogExceptionType = model.ExceptionType;
            logModel.LastReportedLogExceptionDateTime = DateTime.Now;
            _simpleFileStorage.AddOrUpdate(Consts.AdministrativeFileFolderName, logModel);
        }

        /// <summary>
        /// All administrative log state lives in one record with id 1.
        /// </summary>
        private AdministrativeLogModel GetAdministrativeModel()
        {
            return _simpleFileStorage.Find<AdministrativeLogModel>(Consts.AdministrativeFileFolderName,
                                                                   1, string.Empty);
        }
        
        /// <summary>
        /// Reads through the cacheable storage; a missing list yields an empty result.
        /// </summary>
        public List<IpViewModel> GetBlockedIpList()
        {
            return (_cacheableFileStorage.FindAll<IpModel>(Consts.BlockedIpFileName, string.Empty) ?? new List<IpModel>())
                .Select(ip => new IpViewModel { Id = ip.Id, RawIp = ip.RawIp }).ToList();
        }

        /// <summary>
        /// All-or-nothing: every entry must parse. If any fails, the errors are returned and the
        /// stored list is left untouched. Otherwise the whole stored list is replaced, and an empty
        /// input leaves no list stored at all.
        /// </summary>
        public CommonResponse SetBlockedIpList(List<IpViewModel> ipList)
        {
            var response = new CommonResponse();
            var ipModels = new List<IpModel>();
            foreach (var ip in ipList ?? new List<IpViewModel>())
            {
                var ipModel = new IpModel { RawIp = ip.RawIp };
                try
                {
                    ipModel.InterpretRawIp();
                }
                catch (FormatException)
                {
                    // Invalid entries are collected rather than stopping at the first one, so the
                    // caller sees every bad address at once.
                    response.Errors.Add(new ErrorMessage(CommonResource.Constants.ErrorCodes.InvalidValueForField,
                        new KeyValuePair { Key = "RequiredField", Value = ip.RawIp }));
                    continue;
                }
                ipModels.Add(ipModel);
            }

            if (response.Errors.Any())
            {
                return response;
            }

            _simpleFileStorage.DeleteDb(Consts.BlockedIpFileName);
            if (ipModels.Any())
            {
                _simpleFileStorage.StoreData(Consts.BlockedIpFileName, ipModels);
            }
            return response;
        }

        /// <summary>
        /// The id list is translated into a database IN filter; ids with no matching user are
        /// simply absent from the result.
        /// </summary>
        public List<User> GetUserByIdList(List<string> idList)
        {
            return _userDbSet.Where(x => idList.Contains(x.Id)).ToList();
        }

        /// <summary>
        /// Returns a display name for an entity of the given kind, or an empty string for kinds not
        /// handled here.
        /// </summary>
        public string GetEntityName(int id, ControllerName controllerName)
        {
            switch (controllerName)
            {
                case ControllerName.Access:
                    return _uow.GetEntityName<Access>(id);
                case ControllerName.Adjustment:
                    return _uow.GetEntityName<Adjustment>(id);
                // Adjustment items have no name of their own, so the label is built from the
                // parent adjustment's name and the item's priority. A missing item gives an empty
                // string.
                case ControllerName.AdjustmentItem:
                    var adjustmentItem = _adjustmentItemDbSet.FirstOrDefault(a => a.Id == id);
                    if (adjustmentItem == null)
                    {
                        return string.Empty;
                    }
                    var name = _uow.GetEntityName<Adjustment>(adjustmentItem.AdjustmentId);
                    return $"اقلام {name} با اولویت {adjustmentItem.Priority}";
                case ControllerName.BalanceSheet:
                    return _uow.GetEntityName<BalanceSheet>(id);
                case ControllerName.Connection:
                    return _uow.GetEntityName<Connection>(id);
                case ControllerName.FinancialStatement:
                    return _uow.GetEntityName<FinancialStatement>(id);
                case ControllerName.Period:
                    return _uow.GetEntityName<Period>(id);
                case ControllerName.ReportTemplate:
                    return _uow.GetEntityName<ReportTemplate>(id);
                case ControllerName.Tree:
                    return _uow.GetEntityName<Tree>(id);
            }
            return string.Empty;
        }

        /// <summary>
        /// Empty names are written as well, overwriting whatever the holder had.
        /// </summary>
        public void FillEntityName(INameHolder nameHolder, int targetId, ControllerName controllerName)
        {
            var name = GetEntityName(targetId, controllerName);
            nameHolder.Name = name;
        }
    }
}

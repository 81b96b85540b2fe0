using Domino.ViewModels;
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Contracts;
using Domino.DomainClasses;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for Common data access layer.
    /// </summary>
    public interface ICommonService
    {
        /// <summary>
        /// Refreshes JWT tokenData.
        /// </summary>
        /// <param name="oldToken">Token to refresh.</param>
        /// <param name="tokenPartsToRefresh">Parts of the token that are wanted to be refreshed.</param>
        /// <returns>Tokenviewmodel including new tokendata and error information.</returns>
        TokenViewModel RefreshToken(TokenData oldToken, List<TokenPart> tokenPartsToRefresh = null);

        /// <summary>
        /// Finds company and period information of a user.
        /// </summary>
        /// <param name="userId">Id of the user whose company and period information are wanted to be obtained.</param>
        /// <param name="activeCompanyId">Id of the company.</param>
        /// <param name="activePeriodId">Id of the period.</param>
        /// <param name="periods">Periods of the company in which the active one is wanted to be found.</param>
        /// <returns>Model of TokenPeriodInfo.</returns>
        TokenPeriodInfo GetCurrentPeriodForUser(string userId, int activeCompanyId, int activePeriodId,
            List<ActivePeriod> periods);

        /// <summary>
        /// Gets the id of current active period for user and company.
        /// </summary>
        /// <param name="companyId">Company that user has relation to.</param>
        /// <param name="selectedPeriodId">Current selected or relevant period id.</param>
        /// <param name="activePeriods">List of active periods.</param>
        /// <returns>Id of the current user specific period.</returns>
        int GetCurrentPeriodIdForUser(int companyId, int selectedPeriodId, List<ActivePeriod> activePeriods);

        /// <summary>
        /// Finds idname tuple of a company.
        /// </summary>
        /// <param name="activeCompanyId">Id of the company.</param>
        /// <param name="referencePeriodId">Id of the reference period the company has.</param>
        /// <returns>A model holding company id, period id, name and child members.</returns>
        TokenCompanyInfo GetCurrentCompanyForUser(int activeCompanyId, int? referencePeriodId);

        /// <summary>
        /// Refreshes mapping part of the token.
        /// </summary>
        /// <param name="tokenData">TokenData including JWT token and user name.</param>
        /// <returns>If token is refreshed.</returns>
        CustomHttpStatusCodes? RefreshMappingTokenPart(TokenData tokenData);

        /// <summary>
        /// Refreshes permission part of the token.
        /// </summary>
        /// <param name="tokenData">TokenData including JWT token and user name.</param>
        /// <returns>Permissions of the token.</returns>
        List<PermissionType> RefreshPermissionTokenPart(TokenData tokenData);

        /// <summary>
        /// Updates the ActivePeriod of the user.
        /// </summary>
        /// <param name="userId">Id of the user.</param>
        /// <param name="activePeriod">The new ActivePeriod to set.</param>
        void SetActivePeriod(string userId, ActivePeriod activePeriod);

        /// <summary>
        /// Finds the name of an object by its id and controllerName.
        /// </summary>
        /// <param name="id">Id of the object that is wanted to  be found.</param>
        /// <param name="controllerName">Controller of the entity in which the name will be checked.</param>
        /// <returns>Returns the name of the object found by id.</returns>
        string GetEntityName(int id, ControllerName controllerName);

        /// <summary>
        /// Sets entity name to Name field of the given model.
        /// </summary>
        /// <param name="nameHolder">Model to set name field.</param>
        /// <param name="targetId">TargetId of the model to get the name of entity.</param>
        /// <param name="controllerName">Controller of the entity in which the name will be checked.</param>
        void FillEntityName(INameHolder nameHolder, int targetId, ControllerName controllerName);

        /// <summary>
        /// Saves file physically in upload folder to download when it is wanted to be downloaded.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <param name="fileType">File type.</param>
        /// <param name="shouldKeep">Parameter to check if the file should be protected or not.</param>
        /// <returns>Returns an id that represents the file to be downloaded.</returns>
        string SaveFilePath(string path, FileType fileType, bool shouldKeep = false);

        /// <summary>
        /// Gets a SavedFileModel by the given string pathKey.
        /// </summary>
        /// <param name="code">String key to find the path of the file to be downloaded.</param>
        /// <returns>SavedFileModel of the file.</returns>
        SavedFileModel GetFilePathToDownload(string code);

        /// <summary>
        /// Marks the physical file as downloaded in Saves collection to be deleted.
        /// </summary>
        /// <param name="code">Key that represents the file to download.</param>
        void MarkDownloadedFile(string code);
        
        /// <summary>
        /// Gets a SavedFileModel by the given string pathKey.
        /// </summary>
        /// <param name="code">String key to find the path of the file to be downloaded.</param>
        /// <returns>SavedFileModel of the file.</returns>
        SavedFileModel GetFilePath(string code);

        /// <summary>
        /// Deletes old files which was not be downloaded and saved before.
        /// </summary>
        void DeleteOldFiles();

        /// <summary>
        /// Send email to the system admins about new SSO users.
        /// </summary>
        /// <param name="admins">The Domino system admins email addresses.</param>
        /// <param name="userName">The new SSO user name.</param>
        void SendNewSSOUserNotificationEmailToAdmins(List<User> admins, string userName);

        /// <summary>
        /// Gets used log capacity parcent from Saves collection.
        /// </summary>
        /// <returns>log capacity parcent.</returns>
        double GetUsedLogCapacity();

        /// <summary>
        /// Saves used log capacity parcent to Saves collection.
        /// </summary>
        /// <param name="usedCapacity">capacity parcent.</param>
        void SetUsedLogCapacity(double usedCapacity);

        /// <summary>
        /// Gets last saved log capacity parcent from Saves collection.
        /// </summary>
        /// <returns>log capacity parcent.</returns>
        double GetLastUsedLogCapacity();

        /// <summary>
        /// Send email to the system admins about Log Capacity.
        /// </summary>
        /// <param name="admins">The Domino system admins info.</param>
        /// <param name="usedCapacityPercentage">Parcent of usage.</param>
        /// <returns>list<string> that are a dictionary of which execution.</string></returns>
        Dictionary<string, bool> SendLogCapacityWarningEmailToAdmins(List<DomainClasses.User> admins, double usedCapacityPercentage);

        /// <summary>
        /// If there should be an error email.
        /// </summary>
        /// <returns>shold send error email or not.</returns>
        bool ShouldReportLogError();

        /// <summary>
        /// Reads log exception last email from saves collection.
        /// </summary>
        /// <returns>model of error email.</returns>
        LogExceptionEmailModel GetLogExceptionEmailModel();

        /// <summary>
        /// Send email to the system admins about Log Exceptions.
        /// </summary>
        /// <param name="admins">The Domino system admins info.</param>
        /// <param name="model">Last error Model.</param>
        /// <returns>Dictionary of execution results.</returns>
        Dictionary<string, bool> SendLogExceptionWarningEmailToAdmins(List<DomainClasses.User> admins, LogExceptionEmailModel model);

        /// <summary>
        /// Saves last log exception error email to saves collection.
        /// </summary>
        /// <param name="model">model of log exception error.</param>
        void SetReportLogException(LogExceptionEmailModel model);
        /// <summary>
        /// Returns User by IdList.
        /// </summary>
        /// <param name="idList">The user ids.</param>
        /// <returns>List of DomainClasses.User.</returns>
        List<User> GetUserByIdList(List<string> idList);
        /// <summary>
        /// Gets list of blocked Ips
        /// </summary>

        List<IpViewModel> GetBlockedIpList();
        /// <summary>
        /// Saves blocked ips to Saves collection
        /// </summary>
        /// <param name="ipList">The list of ip that should be blocked.</param>
        CommonResponse SetBlockedIpList(List<IpViewModel> ipList);
    }
}

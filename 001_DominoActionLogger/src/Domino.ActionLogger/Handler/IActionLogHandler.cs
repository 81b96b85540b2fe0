/*
 * Query and delete contract over the stored user-activity, account-history and administrative
 * logs, filtered by date range and, where given, by company, account or a list of user ids.
 */
using System;
using System.Collections.Generic;
using Domino.ViewModels;

namespace Domino.ActionLogger.Handler
{
    public interface IActionLogHandler
    {
        IEnumerable<UserActivity> GetActionLogsInDateRange(DateTime startDate, DateTime endDate,
             int companyId);
        IEnumerable<AccountHistory> GetAccountHistoryLogsInDateRange(DateTime startDate, DateTime endDate, string accountId,List<string>userIdList);
        IEnumerable<AccountHistory> GetUnKnownAccountHistoryLogsInDateRange(DateTime startDate, DateTime endDate);
        IEnumerable<UserActivity> GetRecentActivities(int companyId);
        LoginHistoryResponseModel GetFailureAccountHistoryLogs(string accountId);
        /// <summary>
        /// Deletion takes its date as a string, together with the ids to remove.
        /// </summary>
        void Delete(string date, List<int> idList);
        IEnumerable<UserActivity> GetRecentAdministrativeLogs();
        IEnumerable<UserActivity> GetAdministrativeLogsInDateRange(DateTime startDate, DateTime endDate);
    }
}

/*
 * Reads and deletes stored activity and account-history records for reporting, and keeps no state
 * beyond the two injected stores. Date-range queries go through the monthly store, which takes a
 * start and an end date. Today-only, failure-count, administrative and delete calls go through the
 * simple store, which takes one partition string instead. Each call filters records with a
 * predicate over the record type, under the string key "Uact", "Ach" or "AdLg" that it passes.
 */
using Domino.FileStorage.Storage;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;

namespace Domino.ActionLogger.Handler
{
    public class ActionLogHandler : IActionLogHandler
    {
        private readonly ISimpleFileStorage _simpleFileStorage;
        private readonly IMonthlyFileStorage _monthlyFileStorage;

        public ActionLogHandler(ISimpleFileStorage simpleFileStorage, IMonthlyFileStorage monthlyFileStorage)
        {
            _simpleFileStorage = simpleFileStorage;
            _monthlyFileStorage = monthlyFileStorage;
        }

        public IEnumerable<UserActivity> GetActionLogsInDateRange(DateTime startDate, DateTime endDate, int companyId)
        {
            return _monthlyFileStorage.Find<UserActivity>("Uact", startDate, endDate,
                a => a.CompanyId == companyId);
        }

        /// <summary>
        /// A non-empty accountId takes priority, and userIdList is then ignored. Otherwise a
        /// non-empty list matches records of the listed accounts, plus failed records that have no
        /// AccountId. When accountId is empty and the list has no items, the result is an empty
        /// list.
        /// </summary>
        public IEnumerable<AccountHistory> GetAccountHistoryLogsInDateRange(DateTime startDate, DateTime endDate,
            string accountId, List<string> userIdList)
        {
            var result = new List<AccountHistory>();

            if (!string.IsNullOrEmpty(accountId))
            {
                result.AddRange(_monthlyFileStorage.Find<AccountHistory>("Ach", startDate,
                    endDate, a => a.AccountId == accountId));
            }
            else if (userIdList.Count > 0)
            {
                result.AddRange(_monthlyFileStorage.Find<AccountHistory>("Ach", startDate,
                    endDate, a => userIdList.Contains(a.AccountId) ||
                                  (a.AccountId == null && a.ResultState == ActionResultState.Failure)));
            }

            return result;
        }

        /// <summary>
        /// Counts failures for one account in the partition named by today's year-and-month string,
        /// walking newest first and stopping at the second success it meets. Example with records
        /// newest first F, F, S, F, S, F: both leading failures count and the first success is
        /// skipped. The next failure counts, and the second success stops the loop, giving 3
        /// failures. LastFailedLogin is the date of the newest failure. A null or empty accountId
        /// returns null.
        /// </summary>
        public LoginHistoryResponseModel GetFailureAccountHistoryLogs(string accountId)
        {
            if (!string.IsNullOrEmpty(accountId))
            {

                var orderedQuery = _simpleFileStorage
                    .FindAll<AccountHistory>("Ach", a => a.AccountId == accountId, DateTime.Now.ToPersianYearAndMonthString())
                    .OrderByDescending(a => a.Date).ToList();

                var failedLoginCount = 0;
                var successCount = 0;
                DateTime? lastFailedLogin = null;
                foreach (var item in orderedQuery)
                {
                    if (item.ResultState == ActionResultState.Success)
                    {
                        successCount++;
                        if (successCount < 2) continue;

                        break;
                    }

                    if (item.ResultState == ActionResultState.Failure)
                    {
                        // Records are ordered newest first, so only the first failure seen sets
                        // the date.
                        if (lastFailedLogin == null)
                        {
                            lastFailedLogin = item.Date;
                        }

                        failedLoginCount++;
                    }
                }

                return new LoginHistoryResponseModel() { FailedLoginCount = failedLoginCount, LastFailedLogin = lastFailedLogin };

            }
            return null;
        }

        public IEnumerable<AccountHistory> GetUnKnownAccountHistoryLogsInDateRange(DateTime startDate, DateTime endDate)
        {
            var result = new List<AccountHistory>();
            var startDatePersianYearAndMonthString = startDate.ToPersianYearAndMonthString();
            var endDatePersianYearAndMonthString = endDate.ToPersianYearAndMonthString();

            // Returns only failures whose AccountId is null or empty, within the dates handed to
            // the monthly store.
            result.AddRange(_monthlyFileStorage.Find<AccountHistory>("Ach", startDate,
                endDate, a => string.IsNullOrEmpty(a.AccountId) && a.ResultState == ActionResultState.Failure));

            return result;
        }

        public IEnumerable<UserActivity> GetRecentActivities(int companyId)
        {
            // The window runs from 00:00:00 to 23:59:59 of today, and only the partition for
            // today's month is searched.
            var date = DateTime.Now.Date;
            var currentMonth = date.ToPersianYearAndMonthString();
            var startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            var endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            return _simpleFileStorage.FindAll<UserActivity>("Uact",
                a => a.CompanyId == companyId && a.Date >= startDate && a.Date <= endDate, currentMonth).ToList();
        }
        public IEnumerable<UserActivity> GetRecentAdministrativeLogs()
        {
            var date = DateTime.Now.Date;
            var startDate = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            var endDate = new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            return _simpleFileStorage.FindAll<UserActivity>("AdLg", 
                a => a.Date >= startDate && a.Date <= endDate, "").ToList();
        }
        public IEnumerable<UserActivity> GetAdministrativeLogsInDateRange(DateTime startDate, DateTime endDate)
        {
            return _simpleFileStorage.FindAll<UserActivity>("AdLg",
                a => a.Date >= startDate && a.Date <= endDate, "").ToList();
        }

        /// <summary>
        /// date names the storage partition to delete from, and only UserActivity records there
        /// whose Id is in idList are removed.
        /// </summary>
        public void Delete(string date,List<int> idList)
        {
            _simpleFileStorage.Delete<UserActivity>("Uact",a=>idList.Contains(a.Id), date);
        }
    }
}

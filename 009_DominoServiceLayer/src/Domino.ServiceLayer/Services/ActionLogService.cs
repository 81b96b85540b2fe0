/*
 * Serves the user-activity, account-history and online-user report screens, and summarizes a
 * user's login history. Each filter method fetches raw logs through the action-log handler and
 * narrows them by the filter model. It then maps them to view models, sorts them by the requested
 * property and pages them, unless the request is for Excel. The login-history methods begin with
 * the current calendar month and step back one month at a time, up to
 * SystemConfigs.LoginHistoryMonths, while they lack enough Login records. GetAllUserHistoryLog
 * returns Login entries newest first, and the counting helpers depend on that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.FileIO.Excel;
using Domino.ViewModels;
using Domino.ActionLogger.Handler;
using AutoMapper;

using Domino.FileIO.ReportProfiles.ExcelProfiles;
using Domino.FileIO.ReportProfiles.BaseProfiles;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels.Utility;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;


namespace Domino.ServiceLayer
{
    public class ActionLogService : IActionLogService
    {
        private readonly IMapper _mapper;
        private readonly IActionLogHandler _actionLogHandler;

        private readonly IExcelWriter _excelWriter;
        private readonly IUserService _userService;
        /// <summary>
        /// Pairs a requested action with a companion action whose logs are added to the
        /// account-history results: when Login is requested and matched, ActiveUser entries are
        /// appended as well.
        /// </summary>
        private readonly Dictionary<ActionName, ActionName> _mutualActionNames = new Dictionary<ActionName, ActionName>
        {
            { ActionName.Login, ActionName.ActiveUser}
        };

        public ActionLogService(
            IActionLogHandler actionLogHandler, IMapper mapper,
            IExcelWriter excelWriter, IUserService userService)
        {
            _actionLogHandler = actionLogHandler;
            _mapper = mapper;
            _excelWriter = excelWriter;
            _userService = userService;
        }

        public PageModel<UserActivityViewModel> FilterBy(UserActionFilterModel model)
        {
            // Recent mode keeps only each user's latest activity, while the other mode returns
            // every activity in the date range.
            var logs = model.Recent ? GetActionLogs(model) : GetActionLogsWithTimeRange(model);
            // Mapping runs first, so extra information can then be attached by matching each view
            // model back to its source activity.
            var list = AssignExtraProperty(_mapper.Map<List<UserActivityViewModel>>(logs), logs);
            _userService.SetUserCompleteName(list.Cast<IUserNameInfo>().ToList());
            list = list.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();

            // Total counts the sorted list before paging, so the pager sees the full result size;
            // Excel export receives the whole list.
            return new PageModel<UserActivityViewModel>
            {
                Total = list.Count,
                List = model.ForExcel ? list : list.Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        public PageModel<AccountHistoryViewModel> AccountHistoryFilterBy(AccountHistoryFilterModel model)
        {
            // UnknownUser selects the handler's unknown-account logs for the date range, and the
            // other path loads the given user or users with action and result filters.
            var logs = model.UnknownUser ? GetActionLogs(model) : GetAccountHistoryLogs(model);
            if (!string.IsNullOrEmpty(model.NetworkIp))
            {
                // This is a substring match, so a partial IP such as a leading octet still
                // matches, and entries with no recorded IP are dropped.
                logs = logs.Where(x => x.NetworkIp != null && x.NetworkIp.Contains(model.NetworkIp)).ToList();
            }

            var list = _mapper.Map<List<AccountHistoryViewModel>>(logs);
            foreach (var item in list)
            {
                // Uses the display text of the matching user option when one exists; otherwise the
                // mapped name is kept.
                item.UserName = model.Users?.FirstOrDefault(x => x.Value == item.UserId)?.Text ?? item.UserName;
            }

            list = list.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();
            return new PageModel<AccountHistoryViewModel>
            {
                Total = list.Count,
                List = model.ForExcel ? list : list.Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        public PageModel<OnlineUserViewModel> FilterByOnlineUsers(OnlineUserFilterModel model)
        {
            var activities = _actionLogHandler.GetRecentActivities(model.CompanyId).ToList();
            // Here each Users entry carries a user id in Text and a login time in Value, so
            // grouping by Text gives one row per user, and the newest Value becomes that user's
            // last login.
            var list = model.Users.GroupBy(x => x.Text).Select(user =>
            {
                var lastLogin = user.Max(x => x.Value);
                var lastActivity = activities.Where(x => x.UserId == user.Key).OrderByDescending(x => x.Date).FirstOrDefault();
                return new OnlineUserViewModel
                {
                    CreatedByUserId = user.Key,
                    CreatedByCategoryId = model.CompanyId,
                    LastLogin = lastLogin,
                    LastAction = lastActivity?.Date ?? lastLogin,
                    ActionName = lastActivity != null ? lastActivity.ActionName.GetResourceField()?.FaName : null
                };
            }).ToList();

            list = list.OrderBy(model.SortProperty, (int)model.SortDirection).ToList();
            // Unlike the other filters, this one is paged even when ForExcel is set, because the
            // flag is not checked.
            return new PageModel<OnlineUserViewModel>
            {
                Total = list.Count,
                List = list.Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        public LoginHistoryResponseModel GetLoginHistory(string userId)
        {
            var logList = new List<AccountHistory>();
            DateTime firstDateInMonth;
            (DateTime? lastFailedLogin, int failedLoginCount) failedLoginResult;
            var now = DateTime.Now;
            // The window is the current calendar month. For example, on 15 April the query runs
            // from 1 April to 30 April, with both bounds at midnight.
            firstDateInMonth = new DateTime(now.Year, now.Month, 1);
            var lastDateInMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);
            logList = GetAllUserHistoryLog(firstDateInMonth, lastDateInMonth, userId).ToList();
            // Failure counting and the history list read the same current-month logs, and each
            // searches older months on its own if it needs to.
            failedLoginResult = CountFailedLogin(logList, userId, firstDateInMonth);
            var result = new LoginHistoryResponseModel
            {
                FailedLoginCount = failedLoginResult.failedLoginCount,
                LastFailedLogin = failedLoginResult.lastFailedLogin,
                Models = GetLoginHistory(logList.OrderByDescending(x => x.Date).ToList(), firstDateInMonth, userId)
            };

            return result;
        }

        public DateTime? GetLastLoginDate(string userId)
        {
            var logList = new List<AccountHistory>();
            var now = DateTime.Now;
            var firstDateInMonth = new DateTime(now.Year, now.Month, 1);
            var lastDateInMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);
            DateTime? result = null;
            // The first lookup looks for the newest successful login in the current month.
            logList = GetAllUserHistoryLog(firstDateInMonth, lastDateInMonth, userId)
                .Where(x => x.ResultState == ActionResultState.Success).OrderByDescending(x => x.Date).Take(1).ToList();
            if (logList.Count > 0)
                result = logList[0].Date;

            if (SystemConfigs.LoginHistoryMonths > 1 && !result.HasValue)
            {
                // Each pass queries the month that contains now, then moves now to the first day
                // of the previous month. This runs for at most LoginHistoryMonths passes and ends
                // at the first success found.
                for (var i = SystemConfigs.LoginHistoryMonths; !result.HasValue && i > 0; i--)
                {
                    firstDateInMonth = new DateTime(now.Year, now.Month, 1);
                    lastDateInMonth = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);
                    var prevDate = firstDateInMonth.AddDays(-1);
                    var preDateInMonth = new DateTime(prevDate.Year, prevDate.Month, 1);
                    logList = GetAllUserHistoryLog(firstDateInMonth, lastDateInMonth, userId)
                        .Where(x => x.ResultState == ActionResultState.Success).OrderByDescending(x => x.Date).Take(1).ToList();
                    if (logList.Count > 0)
                    {
                        result = logList[0].Date;
                        break;
                    }

                    now = preDateInMonth;
                }
            }

            return result;
        }

        private List<LoginHistoryModel> GetLoginHistory(List<AccountHistory> logList, DateTime date, string userId)
        {
            // logList must be newest first, because the helper walks it in order.
            var loginHistory = GetLatestSuccessFailedLogin(logList);
            if (loginHistory.Count < 3 && SystemConfigs.LoginHistoryMonths > 1)
            {
                var prevDate = DateTime.Now;
                // While fewer than 3 entries are collected, up to LoginHistoryMonths minus 1 older
                // months are added. Each pass loads the month before date, from its first day to
                // prevDate, and then moves date back. For example, date 1 March gives prevDate at
                // the end of February and a query from 1 February.
                for (var i = SystemConfigs.LoginHistoryMonths - 1; loginHistory.Count < 3 && i > 0; i--)
                {
                    var firstDateInMonth = new DateTime(date.Year, date.Month, 1).AddMonths(1);
                    var lastDateInMonth = firstDateInMonth.AddDays(-1);
                    prevDate = date.AddDays(-1);
                    var preDateInMonth = new DateTime(prevDate.Year, prevDate.Month, 1);
                    logList = GetAllUserHistoryLog(preDateInMonth, prevDate, userId).ToList();
                    loginHistory.AddRange(GetLatestSuccessFailedLogin(logList));
                    date = preDateInMonth;
                }
            }

            // Entries from several months are merged, so they are sorted again, and only the
            // newest 5 are kept.
            loginHistory = loginHistory.OrderByDescending(x => x.Date).Take(5).ToList();
            var result = loginHistory.Select(x => new LoginHistoryModel()
            {
                Date = x.Date,
                ResultState = x.ResultState,
                NetworkIp = x.NetworkIp
            }).ToList();
            return result;
        }

        private List<AccountHistory> GetLatestSuccessFailedLogin(List<AccountHistory> logList)
        {
            // When the newest three logins all succeeded, those three are the whole answer.
            var loginHistory =  logList.TakeWhile(x => x.ResultState == ActionResultState.Success).Take(3).ToList();
            if (loginHistory.Count < 3)
            {
                var successLoginCount = 0;
                var failedLoginCount = 0;
                // Otherwise the list is rebuilt by walking the newest-first logs. Successes are
                // kept up to the second one and failures up to the third, while fewer than two
                // successes have been seen. Entries whose state is neither Success nor Fail are
                // skipped.
                loginHistory.Clear();
                foreach (var item in logList)
                {
                    if (item.ResultState == ActionResultState.Success)
                    {
                        successLoginCount++;
                        if (successLoginCount <= 2 && failedLoginCount <= 3)
                        {
                            loginHistory.Add(item);
                        }
                    }

                    if (item.ResultState == ActionResultState.Fail)
                    {
                        failedLoginCount++;
                        if (successLoginCount < 2 && failedLoginCount <= 3)
                        {
                            loginHistory.Add(item);
                        }
                    }

                    // The walk stops at 5 kept entries or at the third success. For example,
                    // F,S,F,S,S keeps F,S,F,S and stops at the third S, which is not added.
                    if (loginHistory.Count >= 5)
                    {
                        break;
                    }

                    if (successLoginCount >= 3)
                    {
                        break;
                    }
                }
            }

            return loginHistory;
        }

        private (DateTime? lastFailedLogin, int failedLoginCount) CountFailedLogin(List<AccountHistory> logList, string userId, DateTime date)
        {
            var result = CountFailedLogin(logList);

            // Older months are searched only while no failure has been found at all. Each pass
            // replaces the result instead of adding to it, so the count comes from the first month
            // that contains a failure.
            for (var i = SystemConfigs.LoginHistoryMonths - 1; !result.lastFailedLogin.HasValue && i > 0; i--)
            {
                var firstDateInMonth = new DateTime(date.Year, date.Month, 1).AddMonths(1);
                var lastDateInMonth = firstDateInMonth.AddDays(-1);
                var prevDate = date.AddDays(-1);
                var preDateInMonth = new DateTime(prevDate.Year, prevDate.Month, 1);
                logList = GetAllUserHistoryLog(preDateInMonth, prevDate, userId).ToList();

                result = CountFailedLogin(logList);

                date = preDateInMonth;
            }

            var rslt = (result.lastFailedLogin, result.failedLoginCount);
            return rslt;
        }

        private IEnumerable<AccountHistory> GetAllUserHistoryLog(DateTime startDate, DateTime endDate, string userId)
        {
            // Only Login actions are kept, and they are ordered newest first, which the counting
            // and history helpers depend on.
            var logList = _actionLogHandler.GetAccountHistoryLogsInDateRange(startDate, endDate, userId, null).
                Where(x => x.ActionName == ActionName.Login).
                OrderByDescending(x => (x.Date));
            return logList;
        }

        private (DateTime? lastFailedLogin, int failedLoginCount) CountFailedLogin(IEnumerable<AccountHistory> logList)
        {
            var failedLoginCount = 0;
            var successLoginCount = 0;
            DateTime? lastFailedLogin = null;

            // Walks the logs from newest to oldest. lastFailedLogin is the first failure met, so
            // it is the most recent one. Failures are counted only until two successes have been
            // passed. For example, S,F,F,S,F gives a count of 2, with the date of the first F, and
            // stops at the last F.
            foreach (var item in logList)
            {
                if (item.ResultState == ActionResultState.Success)
                {
                    successLoginCount++;
                }
                else if (item.ResultState == ActionResultState.Fail)
                {
                    if (!lastFailedLogin.HasValue)
                    {
                        lastFailedLogin = item.Date;
                    }

                    if (successLoginCount < 2)
                    {
                        failedLoginCount++;
                    }
                    else if (successLoginCount >= 2 && lastFailedLogin.HasValue)
                    {
                        break;
                    }
                }
            }

            return (lastFailedLogin, failedLoginCount);
        }

        private List<AccountHistory> GetActionLogs(AccountHistoryFilterModel accountHistoryFilterModel)
        {
            // The two Fix calls run before StartDate and EndDate are read through .Value, which
            // would throw if either were still null.
            accountHistoryFilterModel.FixDateSpan();
            accountHistoryFilterModel.FixTimeSpan();
            return _actionLogHandler.GetUnKnownAccountHistoryLogsInDateRange(accountHistoryFilterModel.StartDate.Value, accountHistoryFilterModel.EndDate.Value).
                ToList();
        }

        public ReturnModel<string> GenerateUserActionExcel(List<UserActivityViewModel> list, string companyName)
        {
            var excelProfile = new ActionLogExcelProfile();
            // Rows are built from the profile's column definitions, so the columns and the cell
            // values stay aligned.
            var reportRows = list.CreateReportRows(excelProfile.ReportColumns);
            var excelRequestModel = new ExcelRequestModel()
            {
                ExcelType = excelProfile.ReportEntity,
                ReportColumns = excelProfile.ReportColumns,
                ReportRows = reportRows,
                SheetName = companyName
            };

            return _excelWriter.GenerateExcel(excelRequestModel);
        }

        private List<UserActivityViewModel> AssignExtraProperty(List<UserActivityViewModel> userActiviyListViewModel, List<UserActivity> userAcitivityList)
        {
            foreach (var itemList in userActiviyListViewModel)
            {
                // The match uses id, original action name and date together, so a view model only
                // picks up data from the exact activity it was mapped from.
                var userActivity = userAcitivityList.FirstOrDefault(x => x.Id == itemList.Id && x.ActionName == itemList.OriginalActionName && x.Date == itemList.Date);
                if (userActivity != null)
                {
                    foreach (var item in userActivity.ActionData)
                    {
                        itemList.ExtraInformation.Add(new KeyValuePair<string, string>(item.Key, item.Value));
                    }

                    // The period is added only for positive ids, so zero or negative ids add no
                    // Period entry.
                    if (userActivity.PeriodId > 0)
                    {
                        itemList.ExtraInformation.Add(new KeyValuePair<string, string>("Period", string.Format("{0}", userActivity.PeriodId)));
                    }
                }
            }

            return userActiviyListViewModel;
        }

        private List<UserActivity> GetActionLogs(UserActionFilterModel FilterModel)
        {
            // Each filter list is applied only when it has items, so an empty list means no
            // restriction on that field.
            var logList = _actionLogHandler.GetRecentActivities(FilterModel.CompanyId);
            if (FilterModel.Users.Any())
            {
                logList = logList.Where(x => FilterModel.Users.Contains(x.UserId)).ToList();
            }

            if (FilterModel.ControllerNames.Any())
            {
                logList = logList.Where(x => FilterModel.ControllerNames.Contains(x.ControllerName)).ToList();
            }

            if (FilterModel.ActionNames.Any())
            {
                logList = logList.Where(x => FilterModel.ActionNames.Contains(x.ActionName)).ToList();
            }
            // After filtering, only the newest activity per user is kept, and the rows are ordered
            // by UserId.
            var result = logList.GroupBy(x => x.UserId).ToList().Select(x => x.OrderByDescending(a => a.Date).FirstOrDefault()).ToList().OrderBy("UserId", 1).ToList();
            return result;
        }

        private List<UserActivity> GetActionLogsWithTimeRange(UserActionFilterModel FilterModel)
        {
            // The dates must be fixed before the casts below, because a null StartDate or EndDate
            // would throw on the cast.
            FilterModel.FixDateSpan();
            FilterModel.FixTimeSpan();
            var logList = _actionLogHandler.GetActionLogsInDateRange((DateTime)FilterModel.StartDate, (DateTime)FilterModel.EndDate, FilterModel.CompanyId).ToList();
            if (FilterModel.Users.Any())
            {
                logList = logList.Where(x => FilterModel.Users.Contains(x.UserId)).ToList();
            }

            if (FilterModel.ControllerNames.Any())
            {
                logList = logList.Where(x => FilterModel.ControllerNames.Contains(x.ControllerName)).ToList();
            }

            if (FilterModel.ActionNames.Any())
            {
                logList = logList.Where(x => FilterModel.ActionNames.Contains(x.ActionName)).ToList();
            }

            return logList;
        }

        private List<AccountHistory> GetAccountHistoryLogs(AccountHistoryFilterModel filterModel)
        {
            filterModel.FixDateSpan();
            filterModel.FixTimeSpan();
            // UserId and UserIdList both go to the handler, which narrows the logs to those users.
            var logList = _actionLogHandler.GetAccountHistoryLogsInDateRange((DateTime)filterModel.StartDate, (DateTime)filterModel.EndDate, filterModel.UserId, filterModel.UserIdList).ToList();
            if (filterModel.ActionNames.Any())
            {
                var item = logList.Where(x => filterModel.ActionNames.Contains(x.ActionName)).ToList();
                List<AccountHistory> drainList = null;
                // When a requested action has a companion in _mutualActionNames and at least one
                // log matched, the companion entries are drawn from the unfiltered list and
                // appended. If nothing matched, the result is empty, and no companion entries are
                // added.
                if (item.Count > 0 && filterModel.ActionNames.Any(a => _mutualActionNames.ContainsKey(a)))
                {
                    drainList = logList.Where(x => _mutualActionNames.ContainsValue(x.ActionName)).ToList();
                    logList = item.Concat(drainList).ToList();
                }
                else
                {
                    logList = item;
                }
            }

            if (filterModel.ResultState.HasValue)
            {
                // Equals compares against the nullable filter value, which is applied only when it
                // is set.
                logList = logList.Where(x => x.ResultState.Equals(filterModel.ResultState)).ToList();
            }

            return logList;
        }

        private List<UserActivityViewModel> Map()
        {
            return new List<UserActivityViewModel>
            {
                new UserActivityViewModel
                {
                    ControllerName = EnumExtensions.GetResourceField(ControllerName.Location).FaName,
                    ActionName = EnumExtensions.GetResourceField(ActionName.GetAll).FaName,
                    ResultState = ActionResultState.Success,
                    Date = DateTime.Now.AddDays(-3),
                    Id = 1,
                    NetworkIp = "192.168.3.1",
                    ExtraInformation = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("آدرس شبکه", "192.168.3.1"),
                        new KeyValuePair<string, string>("تاریخ", "29 اوت 2020")
                    }
                },
                new UserActivityViewModel
                {
                    ControllerName = EnumExtensions.GetResourceField(ControllerName.Order).FaName,
                    ActionName = EnumExtensions.GetResourceField(ActionName.Add).FaName,
                    ResultState = ActionResultState.Fail,
                    Date = DateTime.Now.AddDays(-1),
                    Id = 2,
                    NetworkIp = "192.168.3.1",
                    ExtraInformation = new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("شماره حساب", "1234"),
                        new KeyValuePair<string, string>("تاریخ", "29 اوت 2020")
                    }
                }
            };
        }
    }
}

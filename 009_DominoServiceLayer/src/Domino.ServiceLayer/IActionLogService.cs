using System.Collections.Generic;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for Action Logger data access layer
    /// </summary>
    public interface IActionLogService
    {
        /// <summary>
        /// Filters the results in ActionLogs table by the filter fields given on the view.
        /// </summary>
        /// <param name="model">The view model which holds the filter fields</param>
        /// <returns>Returns log detail as list </returns>
        PageModel<UserActivityViewModel> FilterBy(UserActionFilterModel model);

        /// <summary>
        /// Find login history of the given user id
        /// </summary>
        /// <param name="userId">User id of the user whose login history is wanted to be observed</param>
        /// <returns>Returns a view model that contains list and total number of login dates</returns>
        LoginHistoryResponseModel GetLoginHistory(string userId);

        /// <summary>
        /// Filters the logs for company account action report.
        /// </summary>
        /// <param name="model">Model to filter company account history.</param>
        /// <returns>Returns filtered logs as a list.</returns>
        PageModel<AccountHistoryViewModel> AccountHistoryFilterBy(AccountHistoryFilterModel model);

        /// <summary>
        /// Genareate Excel file of all query results in temp folder and returns the file address
        /// </summary>
        /// <param name="list">Result of query</param>
        /// <param name="companyName">Selected company name</param>
        /// <returns>Returns path of saved file as ReturnModel</returns>
        ReturnModel<string> GenerateUserActionExcel( List<UserActivityViewModel> list, string companyName);

        /// <summary>
        /// Filters the currently signed in users by page number and record limit.
        /// </summary>
        /// <param name="model">Model to filter online users.</param>
        /// <returns>Returns filtered online users as a list.</returns>
        PageModel<OnlineUserViewModel> FilterByOnlineUsers(OnlineUserFilterModel model);
        
        /// <summary>
        /// Gets last login date of given user.
        /// </summary>
        /// <param name="userId">User to get last login date.</param>
        /// <returns>Last login date of given user.</returns>
        System.DateTime? GetLastLoginDate(string userId);
    }
}

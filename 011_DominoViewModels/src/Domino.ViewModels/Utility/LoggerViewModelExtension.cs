/*
 * Turns a logged request model into two audit records: a user activity and an account history.
 * Both copy the request's action, method, IP and result details and stamp the current local time.
 * Both also copy the form data into a new dictionary and append the response's errors and
 * warnings, each as one string of brace-wrapped items.
 */
using Domino.CommonResource.Constants;
using System.Linq;

namespace Domino.ViewModels.Utility
{
    public static class LoggerViewModelExtension
    {
        /// <summary>
        /// Besides the shared fields, records the company and period from the current user data and
        /// writes the period title under the period-name key. The indexer overwrites any such key
        /// already in the form data. Example: errors ["a","b"] are stored as "{a}{b}".
        /// </summary>
        public static UserActivity GetUserActivity(this LoggerViewModel model)
        {
            var userActivity = new UserActivity
            {
                ControllerName = model.ControllerName,
                ActionName = model.ActionName,
                MethodType = model.ActionMethod,
                CompanyId = model.CurrentUserData.CompanyId,
                UserId = model.UserId,
                PeriodId = model.CurrentUserData.PeriodId,
                Date = System.DateTime.Now,
                NetworkIp = model.NetworkIp,
                Url = model.Url,
                ResultState = model.ActionResponseInfo.ActionResultState,
                StatusCode = model.ActionResponseInfo.StatusCode
            };



            userActivity.ActionData = SetActionData(model.FromData);

            userActivity.ActionData[ReportColumnFaNames.PeriodName] = model.CurrentUserData.PeriodTitle;

            // Dictionary.Add throws if the form data already held the error or warning key.
            if (model.ActionResponseInfo.Errors.Any())
                userActivity.ActionData.Add(ReportColumnFaNames.Error,
                    string.Join("", model.ActionResponseInfo.Errors.Select(a => "{" + a + "}").ToList()));

            if (model.ActionResponseInfo.Warnings.Any())
                userActivity.ActionData.Add(ReportColumnFaNames.Warning,
                    string.Join("", model.ActionResponseInfo.Warnings.Select(a => "{" + a + "}").ToList()));

            return userActivity;
        }

        /// <summary>
        /// Marks a token error by adding the token key with an empty value. Add throws if the key
        /// is already present, so this must run at most once per record.
        /// </summary>
        public static UserActivity SetTokenError(this UserActivity userActivity)
        {
            userActivity.ActionData.Add(ReportColumnFaNames.Token, "");

            return userActivity;
        }

        /// <summary>
        /// Unlike the user activity, this record carries the account id and no company, period or
        /// URL. UserId is assigned only when non-empty and otherwise keeps the record's default.
        /// </summary>
        public static AccountHistory GetAccountHistory(this LoggerViewModel model)
        {
            var accountHistory = new AccountHistory
            {
                ActionName = model.ActionName,
                MethodType = model.ActionMethod,
                Date = System.DateTime.Now,
                NetworkIp = model.NetworkIp,
                ResultState = model.ActionResponseInfo.ActionResultState,
                StatusCode = model.ActionResponseInfo.StatusCode,
                AccountId = model.AccountId,
            };
            if (!string.IsNullOrEmpty(model.UserId))
                accountHistory.UserId = model.UserId;

            accountHistory.ActionData = SetActionData(model.FromData);

            if (model.ActionResponseInfo.Errors.Any())
                accountHistory.ActionData.Add(ReportColumnFaNames.Error,
                    string.Join("", model.ActionResponseInfo.Errors.Select(a => "{" + a + "}").ToList()));

            if (model.ActionResponseInfo.Warnings.Any())
                accountHistory.ActionData.Add(ReportColumnFaNames.Warning,
                    string.Join("", model.ActionResponseInfo.Warnings.Select(a => "{" + a + "}").ToList()));

            return accountHistory;
        }



        /// <summary>
        /// Copies the form data so the extra keys the callers add never change the model's own
        /// dictionary; a null argument makes the foreach throw.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> SetActionData(System.Collections.Generic.Dictionary<string, string> fromData)
        {
            var actionData = new System.Collections.Generic.Dictionary<string, string>();
            foreach (var data in fromData)
                actionData.Add(data.Key, data.Value);

            return actionData;
        }
    }

}

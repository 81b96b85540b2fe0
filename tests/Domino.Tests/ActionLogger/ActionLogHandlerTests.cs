/*
 * Checks that ActionLogHandler.GetFailureAccountHistoryLogs counts an account's failed logins only
 * back to the success before its latest one, and that it returns the newest failure time; Dispose
 * deletes the Files/Ach folder under the base directory after each test.
 */
using System;
using System.IO;
using Domino.ActionLogger.Handler;
using Domino.CommonResource.Enums;
using Domino.FileStorage;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ActionLogger
{
    public class ActionLogHandlerTests : IDisposable
    {
        private readonly SimpleFileStorage _storage = new SimpleFileStorage();

        public void Dispose()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "Ach");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void FailedLoginsAreCountedBackToTheLoginBeforeTheCurrentOne()
        {
            var now = DateTime.Now;
            // Index i is i seconds before now: the current success, failures at -1 s and -2 s that
            // are counted, the previous success at -3 s, and a failure at -4 s that lies past it.
            var states = new[] { ActionResultState.Success, ActionResultState.Failure, ActionResultState.Failure, ActionResultState.Success, ActionResultState.Failure };
            for (var i = 0; i < states.Length; i++)
            {
                // as the loggers write them: one file per month
                _storage.AddOrUpdate("Ach", new AccountHistory { AccountId = "u-1", ResultState = states[i], Date = now.AddSeconds(-i) }, now.ToPersianYearAndMonthString());
            }
            // A failure of another account at the same moment must not be counted.
            _storage.AddOrUpdate("Ach", new AccountHistory { AccountId = "u-2", ResultState = ActionResultState.Failure, Date = now }, now.ToPersianYearAndMonthString());

            var history = new ActionLogHandler(_storage, new MonthlyFileStorage()).GetFailureAccountHistoryLogs("u-1");

            Assert.Equal(2, history.FailedLoginCount);
            Assert.Equal(now.AddSeconds(-1), history.LastFailedLogin.Value, TimeSpan.FromMilliseconds(1));
        }
    }
}

/*
 * Tests the trial-balance upload: an Excel workbook built in memory is posted as a base64 data
 * URL, stored as a BalanceSheet with BalanceData rows, listed, paged and deleted, and refused when
 * its debit and credit totals differ. Open signs a distinct user into subsidiary company 3 in
 * period 7 with the balance-sheet permissions. Sheet turns plain rows into the upload model the
 * API expects.
 */
using System;
using System.Linq;
using System.Net;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using OfficeOpenXml;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J11: trial-balance files read from an uploaded Excel file into BalanceSheets / BalanceData (SQL), listed, shown and deleted.</summary>
    [Collection("TestSite")]
    public class BalanceSheetsJobTests
    {
        /// <summary>
        /// Company and period that Open signs in to; the stored sheet is expected to carry
        /// PeriodId.
        /// </summary>
        private const int CompanyId = 3, PeriodId = 7;

        /// <summary>Each test signs in its own user: FileUploadBlocker refuses a user's second upload within UploadTimeSpanSeconds.</summary>
        private static JobSite Open(string userId)
        {
            var site = new JobSite();
            // The balance-sheet filter, post and delete permissions, plus tree filtering, are
            // granted on a subsidiary company in an active period.
            site.SignIn(new TokenUserInfo { UserId = userId, UserName = userId }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId },
                PermissionType.BalanceSheetFilterBy, PermissionType.BalanceSheetPost, PermissionType.BalanceSheetDelete, PermissionType.TreeFilterBy);
            return site;
        }

        /// <summary>An uploaded .xlsx (data URL) with rows code, title, debtor, creditor.</summary>
        private static BalanceSheetAddModel Sheet(string name, params object[][] rows)
        {
            // The package is disposed once the workbook bytes have been taken.
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("TB");
                // Rows are written from the first sheet row on with no header row, so row r lands
                // on sheet row r+1 and value c in column c+1.
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < rows[r].Length; c++)
                        sheet.Cells[r + 1, c + 1].Value = rows[r][c];
                return new BalanceSheetAddModel
                {
                    Name = name,
                    CurrencyType = CurrencyType.Rial,
                    BalancesheetType = BalancesheetType.Excel,
                    FileName = "tb.xlsx",
                    File = "data:application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;base64," + Convert.ToBase64String(package.GetAsByteArray())
                };
            }
        }

        [Fact]
        public void SheetIsReadListedShownAndDeleted()
        {
            using (var site = Open("tb-reader"))
            {
                // One debit of 250 and one credit of 250, so the totals match and the sheet is
                // accepted.
                var created = site.Post("api/balancesheet/post", Sheet("TB 1402", new object[] { "1010", "Cash", 250, 0 }, new object[] { "2010", "Loan", 0, 250 }));
                Assert.True(created.StatusCode == HttpStatusCode.OK, created.Content.ReadAsStringAsync().Result);
                // Success is judged by an empty errors array in the body as well as by the status
                // code.
                Assert.Empty(JobSite.Json(created)["errors"]);
                var stored = site.Db.Set<BalanceSheet>().Single();
                // Both totals are expected as the decimal 250 after reading the two rows.
                Assert.Equal(new object[] { "TB 1402", PeriodId, 250m, 250m }, new object[] { stored.Name, stored.PeriodId, stored.TotalDebtor, stored.TotalCreditor });
                Assert.Equal(new[] { "1010", "2010" }, site.Db.Set<BalanceData>().Where(d => d.BalanceSheetId == stored.Id).Select(d => d.Code).OrderBy(c => c));

                // The stored rows come back paged; a total of 2 means both rows were read.
                var content = site.GetFrom($"api/balancesheetcontent/filterby?sheetId={stored.Id}&sortProperty=Code&pageNumber=1&pageSize=10");
                Assert.True(content.StatusCode == HttpStatusCode.OK, content.Content.ReadAsStringAsync().Result);
                Assert.Equal(2, (int)JobSite.Json(content)["total"]);

                // The sheet appears in the common list requested for the Mapping section.
                var list = JobSite.Json(site.GetFrom("api/common/getbalancesheetlist?controllerName=" + ControllerName.Mapping));
                Assert.Equal("TB 1402", (string)list.Single()["text"]);

                var deleted = site.Post("api/balancesheet/delete", new IdNameHolderModel<int> { Id = stored.Id });
                Assert.True(deleted.StatusCode == HttpStatusCode.OK, deleted.Content.ReadAsStringAsync().Result);
                Assert.Empty(site.Db.Set<BalanceSheet>());
            }
        }

        [Fact]
        public void SheetWhoseTotalsDifferIsRefused()
        {
            using (var site = Open("tb-checker"))
            {
                // The debits total 250 and the credits 200, so the totals differ.
                var created = site.Post("api/balancesheet/post", Sheet("TB 1402", new object[] { "1010", "Cash", 250, 0 }, new object[] { "2010", "Loan", 0, 200 }));
                // The refusal still answers 200 OK; the error code travels in the body.
                Assert.True(created.StatusCode == HttpStatusCode.OK, created.Content.ReadAsStringAsync().Result);
                Assert.Equal(ErrorCodes.FileTotalsAreNotEqual, (string)JobSite.Json(created)["errors"].Single()["code"]);
                // Nothing is stored for a refused sheet.
                Assert.Empty(site.Db.Set<BalanceSheet>());
            }
        }
    }
}

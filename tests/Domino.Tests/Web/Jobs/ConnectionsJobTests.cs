/*
 * Exercises the connection feature end to end through a signed-in JobSite. Each test opens a site
 * with the permissions it needs, posts to or gets API routes, and checks both the JSON answer and
 * the entities left in the site's database double. The first test walks through create, list, a
 * select-list lookup through a stubbed stored procedure, delete, and the endpoint's lookup of a
 * connection by name. The second runs an external module three times: first with nothing deployed,
 * then as a shell script that exits with a code, then as one that writes a trial-balance file.
 * Later steps in each test rely on state left by earlier ones.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J17: connections to external modules (rows in SQL Connections; custom select lists from a stored procedure).</summary>
    [Collection("TestSite")]
    public class ConnectionsJobTests
    {
        /// <summary>
        /// PeriodId serves as both the token's Id and its ReferencePeriod, so checks on the period
        /// handed to the stored procedure or the module compare against this one value.
        /// </summary>
        private const int PeriodId = 7, CompanyId = 1;

        /// <summary>
        /// Signs in user u1 as admin of company CompanyId in the active period PeriodId, with
        /// exactly the permissions passed; the caller disposes the returned site.
        /// </summary>
        private static JobSite Open(params PermissionType[] permissions)
        {
            var site = new JobSite();
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = CompanyId, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = PeriodId }, permissions);
            return site;
        }

        /// <summary>
        /// Builds a balance-sheet connection with one int parameter "year" whose choices come from
        /// the procedure dbo.Years. The second test serializes these ConnectionProperties to seed a
        /// stored Connection, so a change here affects both tests.
        /// </summary>
        private static ConnectionAddModel NewConnection(string name) => new ConnectionAddModel
        {
            Name = name,
            Priority = 1,
            ControllerName = ControllerName.BalanceSheet,
            ConnectionProperties = new ModuleConnectionProperties
            {
                ExecutableFileName = "bank.exe",
                Parameters = new List<ModuleConnectionParameter> { new ModuleConnectionParameter { Key = "year", ParameterType = ParameterType.Int, CustomSelectSource = "dbo.Years" } }
            }
        };

        [Fact]
        public void ConnectionIsCreatedListedAndOffersItsProcedureSelectList()
        {
            using (var site = Open(PermissionType.BalanceSheetManagement, PermissionType.DominoEndpointGetConnectionDetails))
            {
                // The stub is keyed on the procedure name followed by the period-id parameter
                // name, and the getconnectioninfo call below must run exactly that text. The stub
                // answers one item whose text is "1402".
                site.Db.OnProcedure("dbo.Years " + SqlStoredProcedureConstants.PeriodIdInputName, _ => new[] { new SelectItem { Text = "1402", Value = 1402 } });

                var created = site.Post("api/connection/post", NewConnection("Bank"));
                var body = JobSite.Json(created);
                Assert.True(created.IsSuccessStatusCode, body.ToString());
                // Local.Single requires exactly one tracked Connection after the post, and the
                // stored row must carry the signed-in company as CreatedByCategoryId.
                var stored = site.Db.Set<Connection>().Local.Single();
                Assert.Equal(new object[] { "Bank", CompanyId, "bank.exe" }, new object[] { stored.Name, stored.CreatedByCategoryId, stored.ConnectionProperties.ExecutableFileName });
                // The id in the answer's first model must equal the stored row's id.
                Assert.Equal(stored.Id, (int)body["models"][0]["id"]);

                // Filtering by the balance-sheet controller must return only the connection just
                // created.
                var list = JobSite.Json(site.GetFrom("api/connection/filterby?controllerName=" + (int)ControllerName.BalanceSheet));
                Assert.Equal("Bank", (string)list["list"].Single()["name"]);

                var info = JobSite.Json(site.GetFrom("api/connection/getconnectioninfo?id=" + stored.Id));
                Assert.Equal(new[] { "year", "1402" }, new[] { (string)info[0]["key"], (string)info[0]["selectList"][0]["text"] });
                // The last recorded call to the procedure must have received the signed-in
                // PeriodId as its first SqlParameter.
                Assert.Equal(PeriodId, ((System.Data.SqlClient.SqlParameter[])site.Db.CallsOf("dbo.Years @periodId").Last().Item2)[0].Value);

                site.Post("api/connection/delete", new IdNameHolderModel<int> { Id = stored.Id });
                // After the delete, no Connection is left tracked.
                Assert.Empty(site.Db.Set<Connection>().Local);

                // The data-exchange client asks for API connections by name.
                site.Db.Seed(new CompanyBasic { Id = CompanyId, Name = "Parent", CreatedByPeriodId = PeriodId }).Seed(new Company { Id = CompanyId, PeriodId = PeriodId });
                // The seeded Connection reuses the deleted one's serialized Properties, so its
                // parameter list still starts with "year". The companyName is expected to come
                // from the seeded CompanyBasic "Parent".
                site.Db.Seed(new Connection { Id = 50, Name = "Feed", ControllerName = ControllerName.DynamicTable, CreatedByCategoryId = CompanyId, Properties = stored.Properties });
                var details = JobSite.Json(site.GetFrom("api/dominoendpoint/getconnectiondetails/Feed"));
                Assert.Equal(new[] { "Parent", "year" }, new[] { (string)details.Single()["companyName"], (string)details.Single()["parameters"][0]["key"] });
            }
        }

        [Fact]
        public void RunOfAModuleAnswersItsErrorCodeOrReadsItsOutputIntoBalanceSheets()
        {
            // Only the update-balance-sheets endpoint permission is granted, and the run is
            // addressed by ConnectionId 4 seeded below.
            using (var site = Open(PermissionType.DominoEndpointUpdateBalanceSheets))
            {
                site.Db.Seed(new Connection { Id = 4, Name = "Bank", ControllerName = ControllerName.BalanceSheet, CreatedByCategoryId = CompanyId, Properties = Newtonsoft.Json.JsonConvert.SerializeObject(NewConnection("Bank").ConnectionProperties) });

                var response = site.Post("api/dominoendpoint/updatebalancesheets", new ConnectionRunModel { ConnectionId = 4, PeriodId = PeriodId, UserId = "u1", ParameterValues = new List<ConnectionParameterValue>() });

                // With no executable deployed, the answer is the error message formatted with
                // ExternalModuleExecutor.ModuleNotFound. A finished history row for connection 4
                // and user u1 is still written.
                Assert.Equal(string.Format(ErrorCodes.NonDefinedErrorWithCode, ExternalModuleExecutor.ModuleNotFound), (string)JobSite.Json(response));
                Assert.True(site.Db.Set<ConnectionHistory>().Local.Single(h => h.ConnectionId == 4 && h.UserId == "u1").Finished);

                // Deployed under ~/Files/ExternalModules/<name>/, the module runs with its output folder and its exit code is answered.
                var module = System.IO.Path.Combine(site.Root, "Files", "ExternalModules", "bank", "bank.exe");
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(module));
                // The script writes its second argument into ran.txt inside the folder given as
                // its first argument, then exits with 3. The chmod below makes it executable, so
                // this step needs a host with sh and chmod.
                System.IO.File.WriteAllText(module, "#!/bin/sh\necho \"$2\" > \"$1/ran.txt\"\nexit 3\n");
                System.Diagnostics.Process.Start("chmod", "+x " + module).WaitForExit();
                response = site.Post("api/dominoendpoint/updatebalancesheets", new ConnectionRunModel { ConnectionId = 4, PeriodId = PeriodId, UserId = "u1", ParameterValues = new List<ConnectionParameterValue>() });

                // Exit code 3 comes back formatted through the same message as the missing-module
                // case.
                Assert.Equal(string.Format(ErrorCodes.NonDefinedErrorWithCode, 3), (string)JobSite.Json(response));
                var folder = site.Db.Set<ConnectionHistory>().Local.Last(h => h.ConnectionId == 4).FolderName;
                // The output folder is Files/ExternalModules/bank/u1/<FolderName of the last
                // history row>. The module's second argument is expected to be the period id, so
                // ran.txt holds "7".
                Assert.Equal(PeriodId.ToString(), System.IO.File.ReadAllText(System.IO.Path.Combine(site.Root, "Files", "ExternalModules", "bank", "u1", folder, "ran.txt")).Trim());

                // A module that writes a trial balance for sheet 9 and ends well: its output file is read into the sheet's balance data.
                site.Db.Seed(new CompanyBasic { Id = CompanyId, CompanyType = CompanyType.Subsidiary }).Seed(new Period { Id = PeriodId, StateType = StateType.Active }).Seed(new BalanceSheet { Id = 9, PeriodId = PeriodId, CreatedByCategoryId = CompanyId, CurrencyType = CurrencyType.Rial });
                // This script writes a JSON trial balance aimed at destination "9", with columns
                // code, title, debtor and creditor and two records of 250 each. It exits 0 by
                // reaching its end. The rows seeded just above supply the company, the active
                // period and sheet 9.
                System.IO.File.WriteAllText(module, "#!/bin/sh\necho '{\"Destination\":\"9\",\"Cols\":[\"code\",\"title\",\"debtor\",\"creditor\"],\"Records\":[[\"1010\",\"Cash\",\"250\",\"0\"],[\"2010\",\"Loan\",\"0\",\"250\"]]}' > \"$1/tb.txt\"\n");
                response = site.Post("api/dominoendpoint/updatebalancesheets", new ConnectionRunModel { ConnectionId = 4, PeriodId = PeriodId, UserId = "u1", ParameterValues = new List<ConnectionParameterValue>() });

                // A run whose output is read successfully answers an empty JSON array.
                Assert.Equal("[]", response.Content.ReadAsStringAsync().Result);
                // Each record becomes a BalanceData row of sheet 9; the codes are compared in
                // sorted order.
                Assert.Equal(new[] { "1010", "2010" }, site.Db.Set<BalanceData>().Where(d => d.BalanceSheetId == 9).Select(d => d.Code).OrderBy(c => c));
            }
        }
    }
}

/*
 * Exercises dynamic tables through a JobSite signed in for period 7, whose reference period is 5.
 * Table schemes are read from the Mongo double's "Table" collection for period 5, and rows from
 * collections named Tab_{code}_{period}. The main test chains create, list, field and select-list
 * lookups, a scheme lookup and data receipt through the endpoint, then Excel import, export, copy
 * and delete; each step relies on rows added by earlier ones. Separate tests check that a very
 * small decimal keeps its plain text in an export, and that data for an unknown table code is
 * refused.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Hosting;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using MongoDB.Bson;
using OfficeOpenXml;
using Xunit;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J15: dynamic tables (schemes in Mongo "Table" of the reference period's database, rows in Tab_{code}_{period}) and data exchange.</summary>
    [Collection("TestSite")]
    public class DynamicTablesJobTests
    {
        /// <summary>
        /// Rows are stored under PeriodId 7, while ReferencePeriodId 5 selects the Mongo database
        /// that holds both schemes and rows.
        /// </summary>
        private const int PeriodId = 7, ReferencePeriodId = 5;

        private static JobSite Open()
        {
            var site = new JobSite();
            // Seeds period 7 with reference period 5, matching the token signed in below.
            site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = ReferencePeriodId });
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = ReferencePeriodId },
                PermissionType.DynamicTableFilterBy, PermissionType.DynamicTablePost, PermissionType.DynamicTableDelete, PermissionType.DynamicTableDataFilterBy,
                PermissionType.DominoEndpointGetTableScheme, PermissionType.DominoEndpointReceiveData,
                PermissionType.DynamicTableImportFile, PermissionType.DynamicTableGetExcel, PermissionType.DynamicTableCopy);
            return site;
        }

        /// <summary>
        /// The fields, in order, are Code (string), Amount (money), Rate (decimal) and Color (enum
        /// with keys R and G and texts Red and Green). Stored rows key them by position "1" to "4",
        /// so r["2"] is Amount and r["4"] is Color.
        /// </summary>
        private static TableAddModel NewTable(string name) => new TableAddModel
        {
            Name = name,
            Fields = new List<FieldViewModel>
            {
                new FieldViewModel { FieldName = "Code", DataType = TableEnums.DataType.String },
                new FieldViewModel { FieldName = "Amount", DataType = TableEnums.DataType.Money, DataFormat = "DecMoney" },
                new FieldViewModel { FieldName = "Rate", DataType = TableEnums.DataType.Decimal },
                new FieldViewModel { FieldName = "Color", DataType = TableEnums.DataType.Enum, DataFormats = new List<CommonSelectItem<string>> { new CommonSelectItem<string> { Value = "R", Text = "Red" }, new CommonSelectItem<string> { Value = "G", Text = "Green" } } }
            }
        };

        [Fact]
        public void TableIsCreatedListedDescribedAndReceivesData()
        {
            using (var site = Open())
            {
                var created = JobSite.Json(site.Post("api/dynamictable/post", NewTable("Sales")));
                Assert.Empty(created["errors"]);
                // The new scheme is found by name among the reference period's "Table" documents.
                // Its _id is the id the API uses, and its Code names the collection that holds its
                // rows.
                var table = site.Mongo.Documents("Table", ReferencePeriodId).Single(d => d["Name"] == "Sales");
                Assert.Equal(new BsonArray { "Code", "Amount", "Rate", "Color" }, new BsonArray(table["Fields"].AsBsonArray.Select(f => f["Name"])));
                string id = table["_id"].ToString(), code = table["Code"].ToString();
                Assert.Equal(id, (string)created["models"][0]["id"]);

                var list = JobSite.Json(site.GetFrom("api/dynamictable/filterby?sortProperty=Priority&pageNumber=1&pageSize=10"));
                Assert.Equal(new[] { "Sales" }, list["list"].Select(t => (string)t["name"]));
                var fields = JobSite.Json(site.GetFrom("api/selectlist/gettablefields?id=" + id));
                Assert.Equal(new[] { "Code", "Amount", "Rate", "Color" }, fields.Select(f => (string)f["title"]));
                var selectList = JobSite.Json(site.GetFrom("api/common/gettablelist?controllerName=" + (int)ControllerName.DynamicTable));
                Assert.Equal(id, (string)selectList.Single()["value"]);
                var scheme = JobSite.Json(site.GetFrom($"api/dominoendpoint/gettablescheme/{code}/{PeriodId}"));
                Assert.Equal("Sales", (string)scheme["name"]);

                // Each string is one row, with values split by ';' in field order. For example,
                // "A1;10;2.5;R" gives Code A1, Amount 10, Rate 2.5 and Color R.
                var received = site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                {
                    TableCode = int.Parse(code), PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10;2.5;R", "B2;20.5;0.125;G" }
                });
                Assert.Equal(HttpStatusCode.OK, received.StatusCode);
                var rows = site.Mongo.Documents($"Tab_{code}_{PeriodId}", ReferencePeriodId);
                // Amounts read back as 10 and 20.5, and no row may keep the DynamicTitles.Temp
                // field.
                Assert.Equal(new[] { 10m, 20.5m }, rows.Select(r => r["2"].ToDecimal()));
                Assert.All(rows, r => Assert.False(r.Contains(DynamicTitles.Temp)));

                var data = JobSite.Json(site.GetFrom($"api/dynamictabledata/filterby?tableId={id}&pageNumber=1&pageSize=10"));
                Assert.Equal(2, (int)data["total"]);
                // The listed row ids must equal the Mongo _ids, in the same order.
                Assert.Equal(rows.Select(r => r["_id"].ToString()), data["list"].Select(r => (string)r["id"]));

                // An .xlsx adds rows, a list column given by its text or key is stored as its key; an export writes the rows (a Decimal column too); a copy keeps them.
                using (var package = new ExcelPackage())
                {
                    var sheet = package.Workbook.Worksheets.Add("Sales");
                    // Row C3 gives Color by its text "Red" and row D4 by its key "G"; both must be
                    // stored as keys. The workbook is sent as a base64 data URL.
                    sheet.Cells["A1"].LoadFromArrays(new[] { new object[] { "Code", "Amount", "Rate", "Color" }, new object[] { "C3", 5, 3, "Red" }, new object[] { "D4", 40, 0.04, "G" } });
                    var imported = JobSite.Json(site.Post("api/common/postimportfile", new ImportFileModel { ControllerName = ControllerName.DynamicTable,
                        InputData = new DynamicTableAddModel { Id = id, FileName = "sales.xlsx", File = "data:;base64," + System.Convert.ToBase64String(package.GetAsByteArray()) } }));
                    Assert.Empty(imported["errors"]);
                }
                // Four colours are expected: R and G from the received data, then R (given as
                // "Red") and G from the import.
                Assert.Equal(new[] { "R", "G", "R", "G" }, rows.Select(r => r["4"].AsString));
                // Exports columns 1 and 3 (Code and Rate) sorted by field "2", Amount. The amounts
                // are C3 5, A1 10, B2 20.5 and D4 40, so the rows come out in the order C3, A1,
                // B2, D4.
                var excel = JobSite.Json(site.Post("api/filegenerator/postdownloadexcel", new { ControllerName = ControllerName.DynamicTableSearch, InputData = new { TableId = id, Columns = new[] { 1, 3 }, SortProperty = "2" } }));
                Assert.Empty(excel["errors"]);
                // The answer's model is passed to getfilepath, whose answer is mapped to a disk
                // path. The first worksheet's cells then read as the header followed by each row.
                using (var package = new ExcelPackage(new FileInfo(HostingEnvironment.MapPath((string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + excel["model"]))))))
                    Assert.Equal(new[] { "Code", "Rate", "C3", "3", "A1", "2.5", "B2", "0.125", "D4", "0.04" }, package.Workbook.Worksheets.First().Cells.Select(c => c.Text));
                // CopySchmeData copies both scheme and data. The copy's code, taken from the
                // answer, names the new row collection, which must hold all four codes.
                var copied = JobSite.Json(site.Post("api/dynamictable/postcopy", new DynamicTableCopyModel { Id = id, CopyType = DynamicTableCopyType.CopySchmeData }));
                Assert.Empty(copied["errors"]);
                Assert.Equal(new[] { "A1", "B2", "C3", "D4" }, site.Mongo.Documents($"Tab_{copied["models"][0]["code"]}_{PeriodId}", ReferencePeriodId).Select(r => r["1"].AsString));

                // Deleting the table drops its rows (kept in the reference period's database) and answers the last priority of the others.
                Assert.Empty(JobSite.Json(site.Post("api/dynamictable/post", NewTable("Costs")))["errors"]);
                // The table Costs is created before the delete so that another table remains, and
                // its Priority must come back as lastPriority.
                var deleted = JobSite.Json(site.Post("api/dynamictable/delete", new IdNameHolderModel<string> { Id = id }));
                Assert.Empty(deleted["errors"]);
                // Deleting the table leaves its original row collection empty.
                Assert.Empty(site.Mongo.Documents($"Tab_{code}_{PeriodId}", ReferencePeriodId));
                Assert.Equal(site.Mongo.Documents("Table", ReferencePeriodId).Single(d => d["Name"] == "Costs")["Priority"].ToInt32(), (int)deleted["lastPriority"]);
            }
        }

        [Fact]
        public void AVerySmallDecimalIsWrittenInTheExport()
        {
            using (var site = Open())
            {
                // 0.00001 is kept as a double whose text is "1E-05"; showing it must not fail the export.
                var id = (string)JobSite.Json(site.Post("api/dynamictable/post", NewTable("Rates")))["models"][0]["id"];
                // The table's code is needed to address its rows through receivedata.
                var code = site.Mongo.Documents("Table", ReferencePeriodId).Single(d => d["Name"] == "Rates")["Code"].ToString();
                // The Rate value 0.00001 is the small decimal under test.
                Assert.Equal(HttpStatusCode.OK, site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                {
                    TableCode = int.Parse(code), PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10;0.00001;R" }
                }).StatusCode);
                var excel = site.Post("api/filegenerator/postdownloadexcel", new { ControllerName = ControllerName.DynamicTableSearch, InputData = new { TableId = id, Columns = new[] { 1, 3 }, SortProperty = "2" } });
                Assert.Equal(HttpStatusCode.OK, excel.StatusCode);
                // The Rate cell must read "0.00001" and not "1E-05".
                using (var package = new ExcelPackage(new FileInfo(HostingEnvironment.MapPath((string)JobSite.Json(site.GetFrom("api/dominoendpoint/getfilepath/" + JobSite.Json(excel)["model"]))))))
                    Assert.Equal(new[] { "Code", "Rate", "A1", "0.00001" }, package.Workbook.Worksheets.First().Cells.Select(c => c.Text));
            }
        }

        [Fact]
        public void ReceivingDataForAnUnknownTableIsRefused()
        {
            using (var site = Open())
            {
                // No table is created in this test, so code 404 has no scheme. The answer must be
                // status 802 carrying the UndefinedScheme message.
                var response = site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                {
                    TableCode = 404, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10" }
                });
                Assert.Equal(802, (int)response.StatusCode);
                Assert.Equal(Domino.ServiceLayer.CommonMessages.UndefinedScheme, (string)JobSite.Json(response)["message"]);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// J16: calculation documents (Mongo "Document" of the reference period's database) over a dynamic table. Starting the
    /// calculation registers a process in the ProcessManager database (the MongoDB double, JobSite), which the process manager then
    /// initializes and runs through api/dominoendpoint.
    /// </summary>
    [Collection("TestSite")]
    public class DynamicDocumentsJobTests
    {
        private const int PeriodId = 7, ReferencePeriodId = 5;

        private static JobSite Open(out string tableId)
        {
            var site = new JobSite();
            site.Db.Seed(new Period { Id = PeriodId, ReferencePeriod = ReferencePeriodId });
            var table = new Table
            {
                Name = "Sales", Code = 11, PeriodId = PeriodId, Fields = new List<Field>
                {
                    new Field { Name = "Code", Order = 1, DataType = TableEnums.DataType.String },
                    new Field { Name = "Amount", Order = 2, DataType = TableEnums.DataType.Money, DataFormat = "DecMoney" }
                }
            };
            site.Mongo.Set<Table>("Table", ReferencePeriodId).InsertOne(table);
            tableId = table.Id.ToString();
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = ReferencePeriodId },
                PermissionType.DynamicDocumentFilterBy, PermissionType.DynamicDocumentPost, PermissionType.DynamicDocumentCopy, PermissionType.DynamicDocumentApplyCalculation,
                PermissionType.DynamicDocumentPutStateType, PermissionType.DominoEndpointReceiveData);
            return site;
        }

        private static DynamicDocumentAddModel Computational(string title, string tableId) => new DynamicDocumentAddModel
        {
            Title = title,
            DynamicDocumentType = DynamicDocumentType.Computational,
            DocumentProperties = new ComputationalDocumentProperties
            {
                SourceTableId = tableId,
                SourceFieldFormulas = new List<ComputeFieldFormula> { new ComputeFieldFormula { FieldOrder = 2, ComputeType = ComputeType.Column, Value = 2 } }
            }
        };

        [Fact]
        public void DocumentIsCreatedListedAndCopied()
        {
            using (var site = Open(out var tableId))
            {
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", Computational("Cost share", tableId)));
                Assert.Empty(created["errors"]);
                var stored = site.Mongo.Documents("Document", ReferencePeriodId).Single();
                Assert.Equal("Cost share", stored["Title"].AsString);
                Assert.Equal(stored["_id"].ToString(), (string)created["models"][0]["id"]);

                var list = JobSite.Json(site.GetFrom("api/dynamicdocument/filterby?sortProperty=Priority&pageNumber=1&pageSize=10"));
                Assert.Equal(new[] { "Cost share" }, list["list"].Select(d => (string)d["title"]));

                var copied = JobSite.Json(site.Post("api/dynamicdocument/postcopy", new IdNameCollectionContainerModel<string> { IdList = new List<string> { stored["_id"].ToString() } }));
                Assert.Equal(2, site.Mongo.Documents("Document", ReferencePeriodId).Count);
            }
        }

        // condition sets as ConditionTranslator reads them: ['key'][column]['table'] operator '<type>'][<value>]')]
        [Theory]
        [InlineData("(['cs1'][1]['table'] = 'text'][A1]')] & ['cs2'][2]['table'] > 'money'][100]')])", null, "(['cs1&['cs2)")]
        [InlineData("['cs1'][2]['table'] > 'int'][100]')]", ErrorCodes.ConditionRightSideNotMatchWithLeftSide, null)]
        public void SourceTableConditionIsValidatedOnPostAndListedAsItsAggregation(string condition, string error, string aggregation)
        {
            using (var site = Open(out var tableId))
            {
                var model = Computational("Filtered", tableId);
                ((ComputationalDocumentProperties)model.DocumentProperties).SourceTableCondition = condition;
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", model));
                Assert.Equal(error, (string)created["errors"].FirstOrDefault()?["code"]);
                Assert.Equal(error == null ? 1 : 0, site.Mongo.Documents("Document", ReferencePeriodId).Count);
                if (error != null) return;

                var list = JobSite.Json(site.GetFrom("api/dynamicdocument/filterby?sortProperty=Priority&pageNumber=1&pageSize=10"));
                Assert.Equal(aggregation, (string)list["list"].Single()["documentProperties"]["sourceTableConditionAggregation"]);
            }
        }

        // ValidateDocument checks a DeleteCost document (stored as 6) under its name there, Pivot
        [Fact]
        public void DeleteCostConditionIsValidatedOnPost()
        {
            using (var site = Open(out var tableId))
            {
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", new DynamicDocumentAddModel
                {
                    Title = "Removed",
                    DynamicDocumentType = DynamicDocumentType.DeleteCost,
                    DocumentProperties = new DeleteCostDocumentProperties
                    {
                        SourceTableId = tableId,
                        SourceTableCondition = "['cs1'][2]['table'] > 'int'][100]')]",
                        DestinationValues = new List<DeleteCostDestinationValue> { new DeleteCostDestinationValue { SourceFieldOrder = 2, DestinationFieldOrder = 2 } }
                    }
                }));
                Assert.Equal(ErrorCodes.ConditionRightSideNotMatchWithLeftSide, (string)created["errors"].Single()["code"]);
                Assert.Empty(site.Mongo.Documents("Document", ReferencePeriodId));
            }
        }

        // A row-computational document with a fixed value, made active and calculated: the process the site registers, run as the process
        // manager runs it (initializeprocess, startcalculationprocess), sets that value in its table's rows (received as the site receives them).
        [Fact]
        public void CalculationProcessWritesTheComputedValuesIntoTheTableRows()
        {
            using (var site = Open(out var tableId))
            {
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                { TableCode = 11, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10", "B2;20.5" } });
                var documentId = (string)JobSite.Json(site.Post("api/dynamicdocument/post", Computational("Fixed amount", tableId)))["models"][0]["id"];
                site.Post("api/common/putstatetype", new ChangeStateTypeModel
                { ControllerName = ControllerName.DynamicDocument, InputData = new BaseChangeStateTypeModel<string> { IdList = new List<string> { documentId }, StateType = StateType.Active } });

                var processId = (string)JobSite.Json(site.Post("api/dynamicdocument/postdocumentscalculation",
                    new IdNameCollectionContainerModel<string> { IdList = new List<string> { documentId } }))["processId"];
                site.Post("api/dominoendpoint/initializeprocess/" + processId, null);
                site.Post("api/dominoendpoint/startcalculationprocess/" + processId, null);

                var rows = site.Mongo.Documents($"Tab_11_{PeriodId}", ReferencePeriodId);
                Assert.Equal(new[] { 2m, 2m }, rows.Select(r => r["2"].ToDecimal()));
                Assert.All(rows, r => Assert.Equal(documentId, r["transaction"]["documentid"].AsString));
            }
        }

        [Fact]
        public void CalculatingAnUnknownDocumentIsRefusedBeforeAProcessIsRegistered()
        {
            using (var site = Open(out _))
            {
                var response = JobSite.Json(site.Post("api/dynamicdocument/postdocumentscalculation",
                    new IdNameCollectionContainerModel<string> { IdList = new List<string> { ObjectId.GenerateNewId().ToString() } }));
                Assert.Equal(ErrorCodes.RecordNotFound, (string)response["errors"].Single()["code"]);
                Assert.Null((string)response["processId"]);
            }
        }
    }
}

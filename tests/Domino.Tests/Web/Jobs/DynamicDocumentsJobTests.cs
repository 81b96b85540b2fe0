/*
 * Drives dynamic calculation documents end to end through a JobSite. Documents are posted to
 * api/dynamicdocument, validated against the tables they name, and stored in the Document
 * collection of the reference period's Mongo database. They are then calculated by a registered
 * process. Open seeds the period, the Sales table and a signed-in subsidiary user, while AddTable,
 * Text and Money build further tables that receivedata posts fill with semicolon-separated rows in
 * field order. Results are read back from the Tab_{code}_{PeriodId} collections, from the recorded
 * node-value procedure calls and from the process record.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.ProcedureInputs;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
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
        /// <summary>
        /// Two different ids on purpose: Mongo data sits in the database of reference period 5,
        /// while period 7 tags the documents and names the row collections, as in Tab_11_7.
        /// </summary>
        private const int PeriodId = 7, ReferencePeriodId = 5;

        /// <summary>
        /// Returns an open site that the caller must dispose. tableId is the Sales table's Mongo
        /// id, read after InsertOne has filled it in.
        /// </summary>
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
            // Tables live in the Table collection of the reference period's database, where the
            // document endpoints look them up by id.
            site.Mongo.Set<Table>("Table", ReferencePeriodId).InsertOne(table);
            tableId = table.Id.ToString();
            // The permissions cover listing, posting, copying, calculating and activating
            // documents, plus receivedata, which every test uses to load rows.
            site.SignIn(new TokenUserInfo { UserId = "u1", UserName = "admin" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Subsidiary },
                new TokenPeriodInfo { StateType = StateType.Active, Id = PeriodId, ReferencePeriod = ReferencePeriodId },
                PermissionType.DynamicDocumentFilterBy, PermissionType.DynamicDocumentPost, PermissionType.DynamicDocumentCopy, PermissionType.DynamicDocumentApplyCalculation,
                PermissionType.DynamicDocumentPutStateType, PermissionType.DominoEndpointReceiveData);
            return site;
        }

        /// <summary>
        /// Builds a one-formula Computational document over Sales: field 2 (Amount) is computed
        /// with ComputeType.Column and value 2. After calculation, every surviving Sales row holds
        /// Amount 2.
        /// </summary>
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
                // A post answers with an errors array and the created models. An empty errors
                // array means the document was stored.
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", Computational("Cost share", tableId)));
                Assert.Empty(created["errors"]);
                var stored = site.Mongo.Documents("Document", ReferencePeriodId).Single();
                Assert.Equal("Cost share", stored["Title"].AsString);
                // The id returned to the client is the string form of the stored Mongo _id.
                Assert.Equal(stored["_id"].ToString(), (string)created["models"][0]["id"]);

                // Listing is paged and sorted by Priority. With one stored document, the page
                // holds only its title.
                var list = JobSite.Json(site.GetFrom("api/dynamicdocument/filterby?sortProperty=Priority&pageNumber=1&pageSize=10"));
                Assert.Equal(new[] { "Cost share" }, list["list"].Select(d => (string)d["title"]));

                // Copying by id stores a second document next to the first, so the collection
                // count goes from one to two.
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
            // First case: field 1 is String and is compared as text, field 2 is Money and is
            // compared as money, so both sides match and the set is accepted. Second case: Money
            // field 2 is compared as 'int', so the set is refused.
            using (var site = Open(out var tableId))
            {
                var model = Computational("Filtered", tableId);
                ((ComputationalDocumentProperties)model.DocumentProperties).SourceTableCondition = condition;
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", model));
                // FirstOrDefault yields null when there are no errors, which matches the null
                // expected for the valid case.
                Assert.Equal(error, (string)created["errors"].FirstOrDefault()?["code"]);
                // A refused document is not stored at all. Only the valid case leaves exactly one
                // document.
                Assert.Equal(error == null ? 1 : 0, site.Mongo.Documents("Document", ReferencePeriodId).Count);
                // A refused document has nothing to list, so the aggregation check is skipped.
                if (error != null) return;

                var list = JobSite.Json(site.GetFrom("api/dynamicdocument/filterby?sortProperty=Priority&pageNumber=1&pageSize=10"));
                // For the valid two-part set, the listed aggregation keeps the keys and the &
                // joining them, giving (['cs1&['cs2).
                Assert.Equal(aggregation, (string)list["list"].Single()["documentProperties"]["sourceTableConditionAggregation"]);
            }
        }

        // ValidateDocument checks a DeleteCost document (stored as 6) under its name there, Pivot
        [Fact]
        public void DeleteCostConditionIsValidatedOnPost()
        {
            // A DeleteCost document whose condition compares Money field 2 as 'int' gets the same
            // mismatch error as a Computational one, and nothing is stored.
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

        /// <summary>
        /// Adds a table to the reference period's Table collection and returns its id. The code is
        /// what receivedata addresses, and it also names the rows' collection
        /// Tab_{code}_{PeriodId}.
        /// </summary>
        private static string AddTable(JobSite site, string name, int code, DynamicTableRole role, params Field[] fields)
        {
            var table = new Table { Name = name, Code = code, PeriodId = PeriodId, TableRole = role, Fields = fields.ToList() };
            site.Mongo.Set<Table>("Table", ReferencePeriodId).InsertOne(table);
            return table.Id.ToString();
        }

        /// <summary>
        /// Text fields are String, and Money fields carry the DecMoney format used by the Sales
        /// table.
        /// </summary>
        private static Field Text(string name, int order) => new Field { Name = name, Order = order, DataType = TableEnums.DataType.String };
        private static Field Money(string name, int order) => new Field { Name = name, Order = order, DataType = TableEnums.DataType.Money, DataFormat = "DecMoney" };

        // Tables in the layout an Apportionment reads (BuildApportionRow): Costs (accounting: code, title, account, amount in 7), Centers
        // (expense centers: last level, center, share), Allocations (its destination) and the period's Calculation table, with their rows
        private static ApportionmentDocumentProperties ApportionmentTables(JobSite site, string cost, params string[] centers)
        {
            // Costs keep their amount in field 7 and Allocations keep theirs in field 7 and the
            // center in field 5. Row strings must therefore leave the fields in between empty, as
            // "S1;Rent;A100;;;;100" does.
            var properties = new ApportionmentDocumentProperties
            {
                EffectiveDate = new System.DateTime(2024, 3, 20), ApportionBase = 3, OtherFields = new List<DestinationFieldProperties>(),
                SourceTableId = AddTable(site, "Costs", 21, DynamicTableRole.Accounting, Text("Code", 1), Text("Title", 2), Text("Account", 3), Money("Amount", 7)),
                ExpenseCenterTableId = AddTable(site, "Centers", 22, DynamicTableRole.ExpenseCenter,
                    new Field { Name = "Last level", Order = 1, DataType = TableEnums.DataType.Bool }, Text("Center", 2), Money("Share", 3)),
                DestinationTableId = AddTable(site, "Allocations", 23, DynamicTableRole.None, Text("Document", 1), Text("Title", 2), Text("Center", 5), Money("Amount", 7))
            };
            // The Calculations table is added with no rows, so only its presence matters.
            AddTable(site, "Calculations", 24, DynamicTableRole.Calculation, Text("Document", 1), Text("Date", 2), Text("Title", 3));
            // Sends the single cost row to table 21 and the center rows to table 22. For example,
            // "true;C1;30" marks C1 as a last-level center with share 30.
            foreach (var (code, data) in new[] { (21, new[] { cost }), (22, centers) })
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = code, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = data.ToList() });
            return properties;
        }

        /// <summary>
        /// Mirrors the steps of the process manager: activate the documents, register a calculation
        /// process that answers with its id, then initialize and start it. Response statuses are
        /// not checked, so failures only show in later asserts.
        /// </summary>
        private static void Calculate(JobSite site, List<string> ids)
        {
            site.Post("api/common/putstatetype", new ChangeStateTypeModel
            { ControllerName = ControllerName.DynamicDocument, InputData = new BaseChangeStateTypeModel<string> { IdList = ids, StateType = StateType.Active } });
            // processId is read from the registration response and names the process in both
            // following calls.
            var processId = (string)JobSite.Json(site.Post("api/dynamicdocument/postdocumentscalculation", new IdNameCollectionContainerModel<string> { IdList = ids }))["processId"];
            site.Post("api/dominoendpoint/initializeprocess/" + processId, null);
            site.Post("api/dominoendpoint/startcalculationprocess/" + processId, null);
        }

        private static string PostDocument(JobSite site, string title, DynamicDocumentType type, IDocumentProperties properties)
        {
            // Asserts that the document was accepted before returning its stored id, so a refused
            // document fails the test here.
            var created = JobSite.Json(site.Post("api/dynamicdocument/post", new DynamicDocumentAddModel { Title = title, DynamicDocumentType = type, DocumentProperties = properties }));
            Assert.Empty(created["errors"]);
            return (string)created["models"][0]["id"];
        }

        // Documents of every type, made active and calculated in one process, run as the process manager runs it (initializeprocess,
        // startcalculationprocess), in the order they were sent, over rows received as the site receives them. Sales (the Open table):
        // an Aggregation copies its rows to Cost summary and a Column document sends their sum, max and min to the tree's nodes; then a
        // DeleteCost document deletes row C3 (before a Computational document marks the rows as its own) and the Computational
        // document sets every Amount to 2. An Apportionment splits the accounting table Costs over the expense centers of Centers by
        // their shares into Allocations. An Aggregation keyed on Center sums the Expenses of each center into Center totals, and a
        // Transferor moves each row of Costs to the one center its condition picks.
        [Fact]
        public void CalculationProcessComputesDocumentsOfEveryTypeInOneRun()
        {
            using (var site = Open(out var sales))
            {
                // The nodes 901–903 that the Column document targets are checked through the
                // recorded SpUpdateNodeValues calls, not through stored rows.
                site.Db.Seed(new Tree { Id = 900, Name = "Balance", Code = "10001", Pattern = 5, PeriodId = PeriodId, CreatedByCategoryId = 1, TreeType = TreeType.NumeralTree });
                // Rent of 100 is split over C1 (share 30) and C2 (share 70).
                var apportionment = ApportionmentTables(site, "S1;Rent;A100;;;;100", "true;C1;30", "true;C2;70");
                // A second cost row, Power 60, which the Apportionment splits 18/42 and the
                // Transferor moves whole.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 21, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "S2;Power;A200;;;;60" } });
                var summary = AddTable(site, "Cost summary", 25, DynamicTableRole.None, Text("Code", 1), Money("Amount", 2));
                var expenses = AddTable(site, "Expenses", 26, DynamicTableRole.None, Text("Center", 1), Money("Amount", 2));
                var totals = AddTable(site, "Center totals", 27, DynamicTableRole.None, Text("Center", 1), Money("Amount", 2));
                var transfers = AddTable(site, "Transfers", 28, DynamicTableRole.None, Text("Document", 1), Text("Title", 2), Text("Center", 5), Money("Amount", 7));
                // Expenses hold C1 100, C1 20 and C2 250. Summing by the Center key gives C1 120
                // and C2 250.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 26, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "C1;100", "C1;20", "C2;250" } });
                // Sales amounts 10, 20.5 and 4 give sum 34.5, max 20.5 and min 4 for the Column
                // document.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                { TableCode = 11, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10", "B2;20.5", "C3;4" } });
                // Aggregations of type SetValue fill Price of existing Sales rows from Price list by Product, one Sales-shaped table per mode:
                // ManualCalculation (35), Conditional (36: CalculateCondition), NotConditional (37: ZeroingWhenSettling, Sum, Constant)
                var prices = AddTable(site, "Price list", 38, DynamicTableRole.None, Text("Product", 1), Money("Price", 2));
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 38, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A;10", "B;25" } });
                // Each call builds a fresh Sales-shaped table under the given code with an empty
                // Price in every row. Price (field 3) is taken from column 2 of Price list, and
                // the variant adjusts the property before the document is built. Product C has no
                // price row, so its Price stays unset.
                AggregationDocumentProprties SetPrices(int code, System.Action<DestinationValueProperty> variant)
                {
                    var table = AddTable(site, "Sales " + code, code, DynamicTableRole.None, Text("Product", 1), Money("Qty", 2), Money("Price", 3));
                    site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = code, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A;2;", "B;5;", "A;1;", "C;3;" } });
                    var price = new DestinationValueProperty { DestinationField = 3, CalculationValueType = CalculationValueType.CalculationtableColumn, Value = 2, CalculationTableField = 2, ReferenceField = 2 };
                    // The variant edits the same property object that goes into DestinationValues.
                    variant(price);
                    return new AggregationDocumentProprties
                    {
                        SourceTableId = table, DestinationTableId = table, CalculationTableId = prices, DestinationCalculationType = DestinationCalculationType.SetValue,
                        CalculationTableCondition = "['cs1'][1]['table'] = 'table'][1]')]", DestinationTableCondition = "['cs1'][1]['table'] = 'table'][1]')]",
                        DestinationValues = new List<DestinationValueProperty> { price }
                    };
                }
                // Aggregations with a calculation table create their rows: one keyed (on its second field) over its source, Center sales, as its
                // calculation table too; one over Center list, each of whose rows takes the count and sum of the Center sales rows of its center
                var centerSales = AddTable(site, "Center sales", 30, DynamicTableRole.None, Text("Center", 1), Money("Amount", 2));
                var centerList = AddTable(site, "Center list", 31, DynamicTableRole.None, Text("Center", 1), Text("Name", 2));
                var salesByCenter = AddTable(site, "Sales by center", 32, DynamicTableRole.None, Money("Total", 1), Text("Center", 2), Money("Rows", 3));
                var centerReport = AddTable(site, "Center report", 33, DynamicTableRole.None, Text("Center", 1), Text("Name", 2), Money("Total", 3), Money("Rows", 4));
                // Center sales rows C1 100, C1 20 and C2 250 give C1 a total of 120 from 2 rows
                // and C2 a total of 250 from 1 row.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 30, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "C1;100", "C1;20", "C2;250" } });
                // Center list names C1 North and C2 South. The Center report copies these names
                // next to each center's total and row count.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 31, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "C1;North", "C2;South" } });
                // Payroll: a Computational document sets Pay by a formula, Note by a list of text columns, Total to a constant, Base by a list
                // of number columns and Net by a bracketed formula, left to right ((Hours-Wage)+Rate); Costs: a Column document sends the sum,
                // count and average of its Amounts to the nodes of tree 910
                site.Db.Seed(new Tree { Id = 910, Name = "Costs", Code = "10002", Pattern = 5, PeriodId = PeriodId, CreatedByCategoryId = 1, TreeType = TreeType.NumeralTree });
                // Hours is Int, Rate is Decimal and Wage is Money, so the formulas mix number
                // types.
                var payroll = AddTable(site, "Payroll", 40, DynamicTableRole.None, Text("Employee", 1), new Field { Name = "Hours", Order = 2, DataType = TableEnums.DataType.Int }, Money("Wage", 3),
                    new Field { Name = "Rate", Order = 4, DataType = TableEnums.DataType.Decimal }, Money("Pay", 5), Text("Note", 6), new Field { Name = "Total", Order = 7, DataType = TableEnums.DataType.Decimal }, Money("Base", 8), Money("Net", 9));
                var costs = AddTable(site, "Costs", 41, DynamicTableRole.None, Text("Code", 1), Money("Amount", 2));
                // Pay, Total, Base and Net start empty, and Note starts as a one-letter suffix per
                // employee.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel
                { TableCode = 40, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "Sara;40;12.5;1.5;;x;;;", "Ali;30;10;2;;y;;;", "Reza;20;8;2.5;;z;;;" } });
                // Cost amounts 100, 250, 40 and 10 give sum 400, count 4 and average 100.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 41, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "a;100", "b;250", "c;40", "d;10" } });

                // The ids are kept in posting order. ids[4] is the Rent split and ids[6] the
                // Transferor, which the asserts below look up by index.
                var ids = new List<string>
                {
                    PostDocument(site, "Summary", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                    {
                        SourceTableId = sales, DestinationTableId = summary, DestinationCalculationType = DestinationCalculationType.Create,
                        DestinationValues = new List<DestinationValueProperty>
                        {
                            new DestinationValueProperty { DestinationField = 1, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 1 },
                            new DestinationValueProperty { DestinationField = 2, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 2 }
                        }
                    }),
                    PostDocument(site, "Totals", DynamicDocumentType.Column, new ColumnDocumentProperties
                    {
                        SourceTableId = sales, TreeId = 900, DestinationValues = new List<ColumnDestinationValue>
                        {
                            new ColumnDestinationValue { NodeId = 901, FieldOrder = 2, ColumnFunction = ColumnFunction.Sum },
                            new ColumnDestinationValue { NodeId = 902, FieldOrder = 2, ColumnFunction = ColumnFunction.Max },
                            new ColumnDestinationValue { NodeId = 903, FieldOrder = 2, ColumnFunction = ColumnFunction.Min }
                        }
                    }),
                    PostDocument(site, "Remove C3", DynamicDocumentType.DeleteCost, new DeleteCostDocumentProperties
                    {
                        SourceTableId = sales, SourceTableCondition = "['cs1'][1]['table'] = 'text'][C3]')]",
                        DestinationValues = new List<DeleteCostDestinationValue> { new DeleteCostDestinationValue { SourceFieldOrder = 2, DestinationFieldOrder = 2 } }
                    }),
                    PostDocument(site, "Fixed amount", DynamicDocumentType.Computational, (IDocumentProperties)Computational("Fixed amount", sales).DocumentProperties),
                    PostDocument(site, "Rent split", DynamicDocumentType.Apportionment, apportionment),
                    PostDocument(site, "Center totals", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                    {
                        SourceTableId = expenses, DestinationTableId = totals, DestinationCalculationType = DestinationCalculationType.Create, DestinationKeys = new List<int> { 1 },
                        DestinationValues = new List<DestinationValueProperty>
                        {
                            new DestinationValueProperty { DestinationField = 1, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 1 },
                            new DestinationValueProperty { DestinationField = 2, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 2 }
                        }
                    }),
                    PostDocument(site, "Transfer to C2", DynamicDocumentType.Transferor, new ApportionmentDocumentProperties
                    {
                        EffectiveDate = apportionment.EffectiveDate, OtherFields = new List<DestinationFieldProperties>(), SourceTableId = apportionment.SourceTableId,
                        ExpenseCenterTableId = apportionment.ExpenseCenterTableId, ExpenseCenterTableCondition = "['cs1'][2]['table'] = 'text'][C2]')]", DestinationTableId = transfers
                    }),
                    PostDocument(site, "Prices (manual)", DynamicDocumentType.Aggregation, SetPrices(35, v => { })),
                    PostDocument(site, "Prices (conditional)", DynamicDocumentType.Aggregation, SetPrices(36, v => v.CalculateCondition = true)),
                    PostDocument(site, "Prices (not conditional)", DynamicDocumentType.Aggregation, SetPrices(37, v =>
                    {
                        // The not-conditional variant switches to Sum with a Constant calculation
                        // type and zeroing, yet it must still produce the same prices as the other
                        // two modes.
                        v.ZeroingWhenSettling = true; v.CalculationValueType = CalculationValueType.Sum; v.CalculationType = CalculationType.Constant;
                    })),
                    PostDocument(site, "Sales by center", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                    {
                        SourceTableId = centerSales, CalculationTableId = centerSales, DestinationTableId = salesByCenter,
                        DestinationCalculationType = DestinationCalculationType.Create, DestinationKeys = new List<int> { 2 },
                        DestinationValues = new List<DestinationValueProperty>
                        {
                            new DestinationValueProperty { DestinationField = 2, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 1 },
                            new DestinationValueProperty { DestinationField = 1, CalculationValueType = CalculationValueType.Sum, Value = 2, ZeroingWhenSettling = true },
                            new DestinationValueProperty { DestinationField = 3, CalculationValueType = CalculationValueType.RowsCount, Value = 1 }
                        }
                    }),
                    PostDocument(site, "Center report", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                    {
                        SourceTableId = centerList, CalculationTableId = centerSales, CalculationTableCondition = "['cs1'][1]['table'] = 'table'][1]')]",
                        DestinationTableId = centerReport, DestinationCalculationType = DestinationCalculationType.Create,
                        DestinationValues = new List<DestinationValueProperty>
                        {
                            new DestinationValueProperty { DestinationField = 1, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 1 },
                            new DestinationValueProperty { DestinationField = 2, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 2 },
                            new DestinationValueProperty { DestinationField = 3, CalculationValueType = CalculationValueType.Sum, Value = 2 },
                            new DestinationValueProperty { DestinationField = 4, CalculationValueType = CalculationValueType.RowsCount, Value = 1 }
                        }
                    }),
                    PostDocument(site, "Pay", DynamicDocumentType.Computational, new ComputationalDocumentProperties
                    {
                        SourceTableId = payroll, SourceFieldFormulas = new List<ComputeFieldFormula>
                        {
                            new ComputeFieldFormula { FieldOrder = 5, ComputeType = ComputeType.Formula, Value = "[2]*[3]-[3]/[4]*2" },
                            new ComputeFieldFormula { FieldOrder = 6, ComputeType = ComputeType.Column, Value = new List<int> { 1, 6 } },
                            new ComputeFieldFormula { FieldOrder = 7, ComputeType = ComputeType.Formula, Value = "100" },
                            new ComputeFieldFormula { FieldOrder = 8, ComputeType = ComputeType.Column, Value = new List<int> { 3, 4 } },
                            new ComputeFieldFormula { FieldOrder = 9, ComputeType = ComputeType.Formula, Value = "([2]-[3]+[4])" }
                        }
                    }),
                    PostDocument(site, "Cost figures", DynamicDocumentType.Column, new ColumnDocumentProperties
                    {
                        SourceTableId = costs, TreeId = 910, DestinationValues = new List<ColumnDestinationValue>
                        {
                            new ColumnDestinationValue { NodeId = 911, FieldOrder = 2, ColumnFunction = ColumnFunction.Sum },
                            new ColumnDestinationValue { NodeId = 912, FieldOrder = 2, ColumnFunction = ColumnFunction.Count },
                            new ColumnDestinationValue { NodeId = 913, FieldOrder = 2, ColumnFunction = ColumnFunction.Average }
                        }
                    })
                };
                // All fourteen documents are calculated in one process, in list order.
                Calculate(site, ids);

                // Formats each row's given fields joined by ':' and sorts the rows, so the result
                // does not depend on storage order. Decimals are printed as 0.##, so 483.333…
                // shows as 483.33 and 20.0 as 20.
                string Rows(int code, params string[] fields) => string.Join(" ", site.Mongo.Documents($"Tab_{code}_{PeriodId}", ReferencePeriodId)
                    .Select(r => string.Join(":", fields.Select(f => r[f].IsDecimal128 ? r[f].ToDecimal().ToString("0.##") : r[f].ToString()))).OrderBy(r => r));
                // The copy of C3 survives in Cost summary because the Aggregation runs before the
                // DeleteCost removes C3 from Sales.
                Assert.Equal("A1:10 B2:20.5 C3:4", Rows(25, "1", "2"));
                // Each call carries node ids in Value and results in Text. The last call that
                // contains node 901 holds the final figures.
                var nodeValues = site.Db.CallsOf(SqlStoreProcedures.SpUpdateNodeValues).Select(c => (SpUpdateNodeValuesInput)c.Item2).Last(u => u.NodeValues.Any(v => v.Value == 901));
                Assert.Equal(new[] { "901:34.5", "902:20.5", "903:4" }, nodeValues.NodeValues.OrderBy(v => v.Value).Select(v => $"{v.Value}:{v.Text}"));
                // C3 is gone from Sales and both remaining rows hold Amount 2, so the DeleteCost
                // ran before the Computational document.
                Assert.Equal("A1:2 B2:2", Rows(11, "1", "2"));
                // Read as center, amount, title: Rent 100 splits into 30 and 70, and Power 60 into
                // 18 and 42.
                Assert.Equal("C1:18:Power C1:30:Rent C2:42:Power C2:70:Rent", Rows(23, "5", "7", "2"));
                // Every allocation row records the Rent split document in its transaction.
                Assert.All(site.Mongo.Documents("Tab_23_" + PeriodId, ReferencePeriodId), r => Assert.Equal(ids[4], r["transaction"]["documentid"].AsString));
                Assert.Equal("C1:120 C2:250", Rows(27, "1", "2"));
                var transferor = site.Mongo.Documents("Document", ReferencePeriodId).Single(d => d["_id"].ToString() == ids[6]);
                // The condition picks only C2, so each cost row moves there whole: 100 Rent and 60
                // Power.
                Assert.Equal("C2:100:Rent C2:60:Power", Rows(28, "5", "7", "2"));
                // Each transferred row records the Transferor's id in its transaction and carries
                // the document's Code in field 1.
                Assert.All(site.Mongo.Documents("Tab_28_" + PeriodId, ReferencePeriodId), r => Assert.Equal($"{ids[6]}:{transferor["Code"]}", $"{r["transaction"]["documentid"]}:{r["1"]}"));
                // Shows "-" for a row with no field 3, which is how the unpriced product C
                // appears.
                string Prices(int code) => string.Join(" ", site.Mongo.Documents($"Tab_{code}_{PeriodId}", ReferencePeriodId)
                    .Select(r => $"{r["1"]}:{r["2"].ToDecimal():0.##}:{(r.Contains("3") ? r["3"].ToDecimal().ToString("0.##") : "-")}").OrderBy(r => r));
                // All three modes agree: both A rows get 10, B gets 25 and C stays unpriced.
                Assert.All(new[] { 35, 36, 37 }, code => Assert.Equal("A:1:10 A:2:10 B:5:25 C:3:-", Prices(code)));
                // The document is keyed on field 2 (Center): C1 gets Total 120 from 2 rows, and C2
                // gets 250 from 1 row.
                Assert.Equal("C1:120:2 C2:250:1", Rows(32, "2", "1", "3"));
                Assert.Equal("C1:North:120:2 C2:South:250:1", Rows(33, "1", "2", "3", "4"));
                // Sara: Pay = 40*12.5 - 12.5/1.5*2 = 483.33; Note = "Sara"+"x"; Base = 12.5+1.5 =
                // 14; Net = 40-12.5+1.5 = 29. Ali and Reza follow the same arithmetic.
                Assert.Equal("Ali:290:Aliy:100:12:22 Reza:153.6:Rezaz:100:10.5:14.5 Sara:483.33:Sarax:100:14:29", Rows(40, "1", "5", "6", "7", "8", "9"));
                var costFigures = site.Db.CallsOf(SqlStoreProcedures.SpUpdateNodeValues).Select(c => (SpUpdateNodeValuesInput)c.Item2).Last(u => u.NodeValues.Any(v => v.Value == 911));
                Assert.Equal(new[] { "911:400", "912:4", "913:100" }, costFigures.NodeValues.OrderBy(v => v.Value).Select(v => $"{v.Value}:{v.Text}"));

                // Every stored document ends in the Calculated state.
                Assert.All(site.Mongo.Documents("Document", ReferencePeriodId), d => Assert.Equal((int)DocumentCalculationState.Calculated, d["DocumentCalculationState"].ToInt32()));
                // Exactly one process was registered, in the process database, and it finished
                // without errors.
                var process = site.Mongo.Documents("ProcessingItem", DataBaseInfo.GetProcessDataBaseName()).Single();
                Assert.Equal((int)ProcessStatus.DoneSuccessfully, process["ProcessStatus"].ToInt32());
                var states = JObject.Parse(process["OutputData"].AsString)["Output"];
                // The process output lists every document in sent order, each with its final
                // state.
                Assert.Equal(ids.Select(id => $"{id}:{(int)DocumentCalculationState.Calculated}"), states.Select(s => $"{s["Id"]}:{s["DocumentCalculationState"]}"));
            }
        }

        // A document whose source rows its condition leaves out reports its error and ends Failed, the next one still computes and ends
        // Calculated, and the process ends with the error
        [Fact]
        public void ADocumentWithErrorsEndsFailedAndTheOthersCalculated()
        {
            using (var site = Open(out var sales))
            {
                // A single center holds the whole share, so the only thing that can fail is the
                // source condition.
                var apportionment = ApportionmentTables(site, "S1;Rent;A100;;;;100", "true;C1;30");
                // No Costs row has code S9, so the Apportionment finds no source record.
                apportionment.SourceTableCondition = "['cs1'][1]['table'] = 'text'][S9]')]";
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 11, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10" } });
                // The second document is posted without PostDocument's empty-errors assert and is
                // read straight from the response.
                var ids = new List<string> { PostDocument(site, "Rent split", DynamicDocumentType.Apportionment, apportionment), (string)JobSite.Json(site.Post("api/dynamicdocument/post", Computational("Fixed amount", sales)))["models"][0]["id"] };
                Calculate(site, ids);

                var states = site.Mongo.Documents("Document", ReferencePeriodId).ToDictionary(d => d["_id"].ToString(), d => (DocumentCalculationState)d["DocumentCalculationState"].ToInt32());
                Assert.Equal(new[] { DocumentCalculationState.Failed, DocumentCalculationState.Calculated }, ids.Select(id => states[id]).ToArray());
                // The Computational document still set Sales Amount to 2 after the Apportionment
                // failed.
                Assert.Equal(2m, site.Mongo.Documents("Tab_11_" + PeriodId, ReferencePeriodId).Single()["2"].ToDecimal());
                var process = site.Mongo.Documents("ProcessingItem", DataBaseInfo.GetProcessDataBaseName()).Single();
                Assert.Equal((int)ProcessStatus.DoneWithError, process["ProcessStatus"].ToInt32());
                // The single error recorded on the process is the missing-source-record code.
                Assert.Equal(ErrorCodes.CancelCalculationNoSourceRecord, (string)JObject.Parse(process["OutputData"].AsString)["Errors"].Single()["Code"]);
            }
        }

        // CheckRepeatedCodeInExpenseTable: an Apportionment over an expense-center table that holds a center's code twice is refused
        [Fact]
        public void ApportionmentOverAnExpenseTableWithARepeatedCodeIsRefused()
        {
            using (var site = Open(out _))
            {
                // C1 appears twice among the expense centers, with shares 30 and 70.
                var apportionment = ApportionmentTables(site, "S1;Rent;A100;;;;100", "true;C1;30", "true;C1;70");
                var created = JobSite.Json(site.Post("api/dynamicdocument/post", new DynamicDocumentAddModel { Title = "Rent split", DynamicDocumentType = DynamicDocumentType.Apportionment, DocumentProperties = apportionment }));
                Assert.Equal(ErrorCodes.RepeatedCodeInExpenseCenterTable, (string)created["errors"].Single()["code"]);
                // The error names the repeated code in its keyValues.
                Assert.Equal("C1", (string)created["errors"].Single()["keyValues"][0]["value"]);
            }
        }

        [Fact]
        public void CalculatingAnUnknownDocumentIsRefusedBeforeAProcessIsRegistered()
        {
            using (var site = Open(out _))
            {
                // A freshly generated ObjectId matches no stored document.
                var response = JobSite.Json(site.Post("api/dynamicdocument/postdocumentscalculation",
                    new IdNameCollectionContainerModel<string> { IdList = new List<string> { ObjectId.GenerateNewId().ToString() } }));
                Assert.Equal(ErrorCodes.RecordNotFound, (string)response["errors"].Single()["code"]);
                // The refusal carries no process id.
                Assert.Null((string)response["processId"]);
            }
        }

        // A ManualCalculation Aggregation sets the average Price of a product's Region prices, grouped by region (two N rows, one S row):
        // the average of all three rows, not of the two region averages
        [Fact]
        public void AnAverageOverSeveralGroupsWeighsEachGroupByItsRows()
        {
            using (var site = Open(out _))
            {
                // Product A has two N rows (10 and 20) and one S row (60). Averaging all rows
                // gives 30, while averaging the two region averages (15 and 60) would give 37.5.
                var prices = AddTable(site, "Region prices", 38, DynamicTableRole.None, Text("Product", 1), Text("Region", 2), Money("Price", 3));
                var sales = AddTable(site, "Sales 35", 35, DynamicTableRole.None, Text("Product", 1), Money("Qty", 2), Money("Price", 3));
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 38, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A;N;10", "A;N;20", "A;S;60" } });
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 35, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A;2;" } });
                Calculate(site, new List<string> { PostDocument(site, "Average price", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                {
                    SourceTableId = sales, DestinationTableId = sales, CalculationTableId = prices, DestinationCalculationType = DestinationCalculationType.SetValue,
                    CalculationTableCondition = "(['cs1'][1]['table'] = 'table'][1]')] & ['cs2'][2]['table'] <> 'text'][X]')])", DestinationTableCondition = "['cs1'][1]['table'] = 'table'][1]')]",
                    DestinationValues = new List<DestinationValueProperty> { new DestinationValueProperty { DestinationField = 3, CalculationValueType = CalculationValueType.Average, Value = 3 } }
                }) });

                // ExecuteBulkWrites starts its writes without waiting for them
                Assert.True(System.Threading.SpinWait.SpinUntil(() => site.Mongo.Documents("Tab_35_" + PeriodId, ReferencePeriodId).Single().Contains("3"), 10000));
                // 30 = (10+20+60)/3, the average over rows.
                Assert.Equal(30m, site.Mongo.Documents("Tab_35_" + PeriodId, ReferencePeriodId).Single()["3"].ToDecimal());
            }
        }

        // CalculateDocuments skips a document that is not ready for calculation (here already Calculated) and keeps its results
        [Fact]
        public void ADocumentNotReadyForCalculationKeepsItsResults()
        {
            using (var site = Open(out var sales))
            {
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 11, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "A1;10" } });
                var ids = new List<string> { PostDocument(site, "Fixed amount", DynamicDocumentType.Computational, (IDocumentProperties)Computational("Fixed amount", sales).DocumentProperties) };
                // The first run leaves the document Calculated and Amount at 2.
                Calculate(site, ids);

                // Calls the service directly with the already-calculated document and a fresh
                // processing update model, bypassing the process endpoints.
                site.Get<Domino.ServiceLayer.IDynamicTableService>().CalculateDocuments(new DocumentCalculateModel
                { DocumentsIdList = ids, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, CompanyType = CompanyType.Subsidiary, UserId = "u1" }, new Domino.ViewModels.ViewModels.ProcessingUpdateModel());
                // Amount is still 2, the result of the first run.
                Assert.Equal(2m, site.Mongo.Documents("Tab_11_" + PeriodId, ReferencePeriodId).Single()["2"].ToDecimal());
            }
        }

        // A DeleteCost deletes the rows of its table that its condition picks, but not those another document (an Aggregation) made there
        [Fact]
        public void DeleteCostLeavesTheRowsOfAnotherDocument()
        {
            using (var site = Open(out var sales))
            {
                var summary = AddTable(site, "Cost summary", 25, DynamicTableRole.None, Text("Code", 1), Money("Amount", 2));
                // Sales has a C3 row worth 4, which the Aggregation copies into Cost summary.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 11, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "C3;4" } });
                // Cost summary already has a received C3 row worth 7.
                site.Post("api/dominoendpoint/receivedata", new DataReceiverModel { TableCode = 25, PeriodId = PeriodId, ReferencePeriodId = ReferencePeriodId, Data = new List<string> { "C3;7" } });
                var ids = new List<string>
                {
                    PostDocument(site, "Summary", DynamicDocumentType.Aggregation, new AggregationDocumentProprties
                    {
                        SourceTableId = sales, DestinationTableId = summary, DestinationCalculationType = DestinationCalculationType.Create,
                        DestinationValues = new List<DestinationValueProperty>
                        {
                            new DestinationValueProperty { DestinationField = 1, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 1 },
                            new DestinationValueProperty { DestinationField = 2, CalculationValueType = CalculationValueType.SourceTableColumn, SourceField = 2 }
                        }
                    }),
                    PostDocument(site, "Remove C3", DynamicDocumentType.DeleteCost, new DeleteCostDocumentProperties
                    {
                        SourceTableId = summary, SourceTableCondition = "['cs1'][1]['table'] = 'text'][C3]')]",
                        DestinationValues = new List<DeleteCostDestinationValue> { new DeleteCostDestinationValue { SourceFieldOrder = 2, DestinationFieldOrder = 2 } }
                    })
                };
                Calculate(site, ids);

                // Only the copied row (4) is left: the DeleteCost removed the received C3 row and
                // kept the one the Aggregation made.
                Assert.Equal(4m, site.Mongo.Documents("Tab_25_" + PeriodId, ReferencePeriodId).Single()["2"].ToDecimal());
            }
        }
    }
}

/*
 * Checks the BSON stages that DynamicTableService builds for an aggregation document: the $match
 * that picks calculation rows and the $group that accumulates destination values. The service is
 * resolved from AppServices and cast to its concrete type so these methods can be called.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ServiceLayer;
using Domino.ViewModels;
using MongoDB.Bson;
using Domino.Tests.ServiceLayer.Services;
using Xunit;

namespace Domino.Tests.ServiceLayer.DynamicTables
{
    /// <summary>The $match / $group stages DynamicTableService builds for an aggregation document.</summary>
    [Collection("TestSite")]
    public class AggregationPipelineTests
    {
        private static DynamicTableService Service() => (DynamicTableService)new AppServices().Get<IDynamicTableService>();

        private static DynamicDocumentViewModel Document(AggregationDocumentProprties properties) =>
            new DynamicDocumentViewModel { PeriodId = 7, _DocumentProperties = properties };

        [Theory]
        [InlineData(null, 7)]
        [InlineData(0, 7)]
        [InlineData(3, 3)]
        public void CalculationRowsMatchPeriodNormalStateAndNoTempFlag(int? calculationPeriodId, int expectedPeriod)
        {
            var document = Document(new AggregationDocumentProprties { CalculationPeriodId = calculationPeriodId });

            var match = Service().GroupFiltering(document, new TableViewModel(), new TableViewModel(), new List<BsonDocument>())["$match"].AsBsonDocument;

            // The period field name is lower-cased, rows must be Active, and any row with a Temp
            // field is excluded by $exists false.
            Assert.Equal(expectedPeriod, match[DynamicTitles.PeriodId.ToLower()].AsInt32);
            Assert.Equal((int)StateType.Active, match[DynamicTitles.StateType].AsInt32);
            Assert.Equal(new BsonDocument("$exists", false), match[DynamicTitles.Temp]);
        }

        [Theory]
        [InlineData(CalculationValueType.Count, "{ \"$sum\" : 1 }")]
        [InlineData(CalculationValueType.Sum, "{ \"$sum\" : \"$4\" }")]
        [InlineData(CalculationValueType.Avg, "{ \"$avg\" : \"$4\" }")]
        public void DestinationValueBecomesItsGroupAccumulator(CalculationValueType type, string accumulator)
        {
            var values = new List<DestinationValueProperty>
            {
                new DestinationValueProperty { DestinationField = 9, CalculationValueType = type, Value = 4 },
                // a second value for the same destination field is ignored
                new DestinationValueProperty { DestinationField = 9, CalculationValueType = CalculationValueType.Avg, Value = 5 }
            };
            // The group key passes through unchanged as _id.
            var key = new BsonDocument("2", "$2");

            var group = Service().GetAggregationCalculationGroup(values, key)["$group"].AsBsonDocument;

            Assert.Equal(key, group["_id"]);
            // Count sums 1 per row, while Sum and Avg read the field named by Value, so 4 becomes
            // "$4". The second entry for field 9 adds nothing, leaving _id and 9 as the only two
            // elements.
            Assert.Equal(BsonDocument.Parse(accumulator), group["9"]);
            Assert.Equal(2, group.ElementCount);
        }
    }
}

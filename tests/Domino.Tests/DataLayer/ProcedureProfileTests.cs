/*
 * Checks how procedure profiles turn an input object into SQL parameters: values are filled by
 * name and listed in procedure order, enums become ints, nulls become DBNull, and lists become
 * DataTables typed as SQL table types. It also checks ResultSet counts. Through DominoDbContext,
 * it checks that every name in SqlStoreProcedures has a matching profile that an input of its type
 * can fill.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Constants;
using Domino.DataLayer.Context;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.Procedures;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Xunit;

namespace Domino.Tests.DataLayer
{
    public class ProcedureProfileTests
    {
        /// <summary>
        /// Single throws when no parameter, or more than one, has the name, so a misspelled name
        /// fails the test instead of returning null.
        /// </summary>
        private static object Value(IProcedureProfile profile, string name) =>
            profile.GetParameters().Single(p => p.ParameterName == name).Value;

        [Fact]
        public void ParametersAreFilledByNameAndListedInTheProcedureOrder()
        {
            var profile = new SpCutNodeProfile();
            profile.FillParameters(new SpCutNodeInput { PeriodId = 4, NodeId = 10, NewParent = 20, OldParent = 30 });

            // Names are joined with ", " in the order the procedure declares them, and
            // GetParameters yields the values in that same order.
            Assert.Equal("@nodeId, @newParent, @oldParent, @periodId", profile.GetParameterNames());
            Assert.Equal(new object[] { 10, 20, 30, 4 }, profile.GetParameters().Select(p => p.Value));
        }

        [Fact]
        public void EnumsBecomeIntNullsBecomeDbNullAndListsBecomeTables()
        {
            var profile = new SpGetMappingBalanceDataProfile();
            profile.FillParameters(new SpGetMappingBalanceDataInput
            {
                SortDirection = SortDirection.Descending,
                FilterType = BalanceDataFilterType.Title,
                SearchKey = null,
                ForbiddenKeys = new List<DbTextListModel> { new DbTextListModel { Text = "101" }, new DbTextListModel { Text = "102" } }
            });

            // SortDirection.Descending becomes 1 and BalanceDataFilterType.Title becomes 2, the
            // int values of those enum members.
            Assert.Equal(1, Value(profile, "@sortDirection"));
            Assert.Equal(2, Value(profile, "@filterType"));
            Assert.Equal(DBNull.Value, Value(profile, "@searchKey"));
            // SortBy was never set, so an unset value also gives DBNull, just like the explicit
            // null of SearchKey.
            Assert.Equal(DBNull.Value, Value(profile, "@sortBy"));

            var table = Assert.IsType<DataTable>(Value(profile, "@forbiddenKeys"));
            // The table parameter carries the SQL table type name, and each list item becomes one
            // row of its Text column.
            Assert.Equal("[dbo].[TextListModel]", profile.GetParameters().Single(p => p.ParameterName == "@forbiddenKeys").TypeName);
            Assert.Equal(new[] { "101", "102" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Text"]));
        }

        [Fact]
        public void TableColumnsFollowThePropertyOrderOfTheRowType()
        {
            var profile = new SpGetNodesUpdateChainProfile();
            profile.FillParameters(new SpGetNodesUpdateChainInput
            {
                Nodes = new List<DbSelectItem> { new DbSelectItem { Text = "A", Value = 7 } }
            });
            var nodes = (DataTable)Value(profile, "@nodes");
            Assert.Equal(new[] { "Text", "Value" }, nodes.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "A", 7 }, nodes.Rows[0].ItemArray);

            var ids = new SpCalculateNodesAncestorsProfile();
            // A collection initializer without new adds to the list the input already holds, so
            // NodeIdList must be non-null right after construction.
            ids.FillParameters(new SpCalculateNodesAncestorsInput { NodeIdList = { new DbIdListModel { ItemId = 5 } } });
            var idTable = (DataTable)Value(ids, "@nodeIdList");
            // The ItemId property appears as the column Id, so columns are not always named after
            // their properties.
            Assert.Equal(new[] { "Id" }, idTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(5, idTable.Rows[0]["Id"]);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void ProfilesWithoutTheirOwnResultSetFollowSetResultSetCount(bool reset, int expected)
        {
            var profile = new SpGetListOfEntitiesProfile();
            var fixedProfile = new SpGetMappingsProfile();
            if (reset)
            {
                profile.SetResultSetCount(2);
                fixedProfile.SetResultSetCount(1);
            }

            Assert.Equal(expected, profile.ResultSet);
            // SpGetMappingsProfile keeps 2 even after SetResultSetCount(1), while
            // SpGetListOfEntitiesProfile starts at 1 and takes the count it is given.
            Assert.Equal(2, fixedProfile.ResultSet);
        }

        [Fact]
        public void EveryStoredProcedureHasAProfileWhoseParametersItsInputFills()
        {
            var names = typeof(SqlStoreProcedures).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null)).ToList();

            using (var context = new DominoDbContext())
            {
                foreach (var name in names)
                {
                    var profile = context.GetProcedureProfile(name);
                    Assert.True(profile != null, name);
                    Assert.Equal(name, profile.Name);

                    // GetUninitializedObject runs no constructor, so every field is null or zero,
                    // the emptiest input a profile can get; even so, no parameter value may be
                    // null.
                    var input = (IProcedureInputConvertible)FormatterServices.GetUninitializedObject(profile.InputDataType);
                    profile.FillParameters(input);
                    Assert.All(profile.GetParameters(), p => Assert.NotNull(p.Value));
                }
            }
            // The lower bound stops the test from passing if reflection found no procedure names.
            Assert.True(names.Count >= 74);
        }
    }
}

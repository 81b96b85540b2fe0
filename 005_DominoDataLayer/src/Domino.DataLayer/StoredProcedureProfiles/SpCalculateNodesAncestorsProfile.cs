/*
 * Describes the call of [dbo].[SP_CalculateNodeGroupAncestors] with a period, a tree and a list of
 * node ids taken from an SpCalculateNodesAncestorsInput; no result set is read back.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCalculateNodesAncestorsProfile: BaseProcedureProfile
    {
        public SpCalculateNodesAncestorsProfile()
        {
            // @nodeIdList receives a DataTable whose columns are the readable properties of the
            // list's item type, which for DbIdListModel is only Id, as [dbo].[IdListModel]
            // expects.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@treeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeIdList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CalculateNodeGroupAncestors]"; } }
        /// <summary>
        /// Zero, fixed by this override, so SetResultSetCount cannot raise it.
        /// </summary>
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCalculateNodesAncestorsInput); } }
    }
}

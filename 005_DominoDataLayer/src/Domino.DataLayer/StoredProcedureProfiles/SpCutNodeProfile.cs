/*
 * Describes [dbo].[SP_CutNode], which has four Int parameters (the node id, the new parent, the
 * old parent and the period id), a result-set setting of 0 and the input type SpCutNodeInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCutNodeProfile: BaseProcedureProfile
    {
        public SpCutNodeProfile()
        {
            // The array lists @newParent before @oldParent. All four parameters are Int, and none
            // gets a value here.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@newParent",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@oldParent",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CutNode]"; } }
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCutNodeInput); } }
    }
}

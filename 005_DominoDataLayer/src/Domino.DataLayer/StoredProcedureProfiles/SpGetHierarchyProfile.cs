/*
 * Describes [dbo].[SP_GetHierarchy], which has four Int parameters (@entity, @id, @periodId and
 * @type), a result-set setting of 1 and the input type SpGetHierarchyInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpGetHierarchyProfile: BaseProcedureProfile
    {
        public SpGetHierarchyProfile()
        {
            // All four parameters are Int, so @entity and @type carry integers rather than text.
            // Only names and types are set here, and the values are left unset.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@entity",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@id",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@type",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_GetHierarchy]"; } }                // Important: is correct the name of store procedure here
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpGetHierarchyInput); } }
    }
}

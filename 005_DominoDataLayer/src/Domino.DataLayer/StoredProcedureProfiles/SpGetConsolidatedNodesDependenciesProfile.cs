/*
 * Describes [dbo].[SP_ReportConsolidatedNodesDependencies]: a table-valued @companyIdList of type
 * [dbo].[IdListModel] followed by an Int @periodId, with a result-set setting of 1 and the input
 * type SpGetConsolidatedNodesDependenciesInput. The class name and the procedure name differ; the
 * Name string is what identifies the procedure.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpGetConsolidatedNodesDependenciesProfile: BaseProcedureProfile
    {
        public SpGetConsolidatedNodesDependenciesProfile()
        {
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyIdList",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[IdListModel]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_ReportConsolidatedNodesDependencies]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpGetConsolidatedNodesDependenciesInput); } }
    }
}

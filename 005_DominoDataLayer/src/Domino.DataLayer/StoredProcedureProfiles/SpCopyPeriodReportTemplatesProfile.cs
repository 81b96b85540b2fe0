/*
 * Describes [dbo].[SP_CopyPeriodReportTemplates]: source and destination period ids, a user id and
 * a table-valued folders list, with a result-set setting of 2 and the input type
 * SpPeriodCopyUserIdFoldersInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCopyPeriodReportTemplatesProfile : BaseProcedureProfile
    {
        public SpCopyPeriodReportTemplatesProfile()
        {
            // @folders uses the table type [dbo].[ConnectionModel] rather than an id list, so its
            // rows must match that type's columns on the server. The @destinationPeriodId
            // initializer starts on the line of the first one's closing brace, but it is still the
            // second element.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sourcePeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@destinationPeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@userId",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@folders",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[ConnectionModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyPeriodReportTemplates]"; } }
        public override Int32 ResultSet { get { return 2; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpPeriodCopyUserIdFoldersInput); } }
    }
}

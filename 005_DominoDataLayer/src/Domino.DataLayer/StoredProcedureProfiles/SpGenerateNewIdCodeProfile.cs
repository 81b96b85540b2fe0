/*
 * Describes [dbo].[SP_GenerateNewIdCode]: two Int parameters, @requestCount and then @codePattern,
 * with a result-set setting of 1 and the input type SpGenerateNewIdCodeInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpGenerateNewIdCodeProfile: BaseProcedureProfile
    {
        public SpGenerateNewIdCodeProfile()
        {
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@requestCount",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@codePattern",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_GenerateNewIdCode]"; } }
        /// <summary>
        /// Returns 1, as the other lookup profiles here do, while most copy profiles return 0.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpGenerateNewIdCodeInput); } }
    }
}

/*
 * Describes the call to [dbo].[SP_GetPeriodNodeCodes]. It declares a single integer @periodId, one
 * result set, and the shared SpPeriodIdInput as the input type.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// کدهای گره های یک دوره
    /// </summary>
    public class SpGetPeriodNodeCodesProfile : BaseProcedureProfile
    {
        public SpGetPeriodNodeCodesProfile()
        {
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter { ParameterName = "@periodId", SqlDbType = System.Data.SqlDbType.Int }
            };
        }
        public override string Name { get { return "[dbo].[SP_GetPeriodNodeCodes]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpPeriodIdInput); } }
    }
}

/*
 * Profiles [dbo].[SP_RecalculateCashFlowTrees], which takes only a period id.
 */
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// recalculate cash-flow trees columns
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRecalculateCashFlowTreesProfile : BaseProcedureProfile
    {
        public SpRecalculateCashFlowTreesProfile()
        {
            // A single Int @periodId is the whole parameter list, and it matches the generic
            // SpPeriodIdInput given as the input type.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@periodId", SqlDbType.Int)
            };
        }

        public override string Name => "[dbo].[SP_RecalculateCashFlowTrees]";
        /// <summary>
        /// Unlike the refresh, remove and update profiles alongside it, this profile reports a
        /// result-set count of 1.
        /// </summary>
        public override int ResultSet => 1;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpPeriodIdInput);
    }
}

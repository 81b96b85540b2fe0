/*
 * Profiles [dbo].[SP_RemoveUnavailableNodeUsagesInPeriod] with a result-set count of 0. The
 * procedure name differs from the class name, so look for the former in the database.
 */
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// remove bad references to forbidden nodes in node usages
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRemoveUnavailableNodesAfterCopyPeriodProfile : BaseProcedureProfile
    {
        public SpRemoveUnavailableNodesAfterCopyPeriodProfile()
        {
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@sourcePeriodId", SqlDbType.Int),
                new SqlParameter("@destinationPeriodId", SqlDbType.Int)
            };
        }

        public override string Name => "[dbo].[SP_RemoveUnavailableNodeUsagesInPeriod]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        /// <summary>
        /// The input type is written with its full namespace because this file has no using for the
        /// CommonInputs namespace.
        /// </summary>
        public override System.Type InputDataType => typeof(Domino.DataLayer.ProcedureInputs.CommonInputs.SpPeriodCopyInput);
    }
}

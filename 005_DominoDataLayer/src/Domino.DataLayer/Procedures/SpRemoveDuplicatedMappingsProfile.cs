/*
 * Profiles [dbo].[SP_RemoveDuplicatedMappings], taking SpPeriodIdTreeIdBalanceSheetIdInput and
 * reporting a result-set count of 0.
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
    /// remove duplicated node mappings
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRemoveDuplicatedMappingsProfile : BaseProcedureProfile
    {
        public SpRemoveDuplicatedMappingsProfile()
        {
            // All three parameters are Int scalars with no table-valued list, so tree, period and
            // balance-sheet id alone set the scope. @treeId comes before @periodId here, unlike
            // most profiles in this set.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@balanceSheetId", SqlDbType.Int)
            };
        }

        public override string Name => "[dbo].[SP_RemoveDuplicatedMappings]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpPeriodIdTreeIdBalanceSheetIdInput);
    }
}

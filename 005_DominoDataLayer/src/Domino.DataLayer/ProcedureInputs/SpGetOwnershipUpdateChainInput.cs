/*
 * Input for the ownership update-chain procedure: period and company ids plus target companies as
 * DbValueConnection items.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetOwnershipUpdateChainInput : SpPeriodIdCompanyIdInput
    {
        public SpGetOwnershipUpdateChainInput()
        {
            // Initialised empty, so it is never null.
            this.TargetCompanies = new List<DbValueConnection>();
        }

        public List<DbValueConnection> TargetCompanies { get; set; }
    }
}

/*
 * Input for integrating mapping trees: period, company and user ids plus lists of company ids to
 * add and to delete.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpIntegrateMappingTreesInput : SpPeriodIdCompanyIdUserIdInput
    {
        public SpIntegrateMappingTreesInput()
        {
            // Both lists start empty, so an add-only or delete-only call leaves the other list
            // empty rather than null.
            this.CompaniesToAdd = new List<DbIdListModel>();
            this.CompaniesToDelete = new List<DbIdListModel>();
        }

        public List<DbIdListModel> CompaniesToAdd { get; set; }

        public List<DbIdListModel> CompaniesToDelete { get; set; }
    }
}

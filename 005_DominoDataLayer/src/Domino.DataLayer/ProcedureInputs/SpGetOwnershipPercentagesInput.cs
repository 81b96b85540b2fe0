/*
 * Input for the ownership-percentages procedure: a period id plus owner and affiliate id lists.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetOwnershipPercentagesInput : SpPeriodIdInput
    {
        public SpGetOwnershipPercentagesInput()
        {
            // Both lists start empty, so an unset side is empty rather than null.
            this.Owners = new List<DbIdListModel>();
            this.Affiliates = new List<DbIdListModel>();
        }

        public List<DbIdListModel> Owners { get; set; }

        public List<DbIdListModel> Affiliates { get; set; }
    }
}

/*
 * Period copy input with a user id and excluded node ids, built only through its four-argument
 * constructor.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using System.Collections.Generic;
    using System.Linq;

    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpPeriodCopyUserIdExcludeNodeIdInput : SpPeriodCopyUserIdInput
    {
        public SpPeriodCopyUserIdExcludeNodeIdInput(int sourcePeriodId, int destinationPeriodId, string userId, List<int> excludedNodes)
        {
            this.SourcePeriodId = sourcePeriodId;
            this.DestinationPeriodId = destinationPeriodId;
            this.UserId = userId;
            // Maps each excluded id: for example, [3, 7] gives two DbIdListModel items with Id 3
            // and 7. A null list throws from Select.
            this.ExcludedNodes = excludedNodes.Select(a => new DbIdListModel { Id = a }).ToList();
        }

        public List<DbIdListModel> ExcludedNodes { get; set; }
    }
}

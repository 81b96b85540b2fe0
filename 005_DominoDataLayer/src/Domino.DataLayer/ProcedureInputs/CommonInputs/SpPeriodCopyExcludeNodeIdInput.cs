/*
 * Period copy input that also carries the node ids to exclude, held as DbIdListModel items.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    using System.Collections.Generic;
    using System.Linq;

    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpPeriodCopyExcludeNodeIdInput : SpPeriodCopyInput
    {
        public SpPeriodCopyExcludeNodeIdInput()
        {
            // Starts with an empty list, so exclusions can be added without a null check.
            this.ExcludedNodes = new List<DbIdListModel>();
        }

        public SpPeriodCopyExcludeNodeIdInput(int sourcePeriodId, int destinationPeriodId, List<int> excludedNodes)
        {
            this.SourcePeriodId = sourcePeriodId;
            this.DestinationPeriodId = destinationPeriodId;
            // Each int becomes one DbIdListModel with that Id, keeping order and duplicates. A
            // null list throws ArgumentNullException from Select.
            this.ExcludedNodes = excludedNodes.Select(a => new DbIdListModel { Id = a }).ToList();
        }

        public List<DbIdListModel> ExcludedNodes { get; set; }
    }
}

/*
 * Request naming which nodes to fetch values for in one period and company type: mapping,
 * integrated, formulated and destination nodes, plus a cash-flow tree flag and id. The constructor
 * fills every list with an empty one, so callers can add items without null checks.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class GetNodeValuesModel
    {
        public GetNodeValuesModel()
        {
            MappingNodes = new List<int>();
            IntegratedNodes = new List<SpGroupNodeUpdate>();
            FormulatedNodes = new List<int>();
            DestinationNodes = new List<int>();
        }
        public int PeriodId { get; set; }

        public CompanyType CompanyType { get; set; }

        public List<int> MappingNodes { get; set; }

        public List<SpGroupNodeUpdate> IntegratedNodes { get; set; }

        public List<int> FormulatedNodes { get; set; }

        public bool IsCashFlowTree { get; set; }

        public int CashFlowTreeId { get; set; }

        public List<int> DestinationNodes { get; set; }
    }
}

/*
 * Value, formula and cash-flow calculation setting for a single node.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class NodeValueModel
    {
        public int NodeId { get; set; }

        public string Value { get; set; }

        public string Formula { get; set; }

        public CashFlowCalculation CashFlowCalculation { get; set; }
    }
}

/*
 * Extends IdNameHolderModel<int> with an amount type and a node id, for deleting an adjustment
 * item.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentItemDeleteModel : IdNameHolderModel<int>
    {
        public AmountType AmountType { get; set; }
        public int NodeId { get; set; }
    }
}

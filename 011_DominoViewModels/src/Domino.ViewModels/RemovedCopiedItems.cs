/*
 * Pairs an adjustment id with the priority of an item.
 */
namespace Domino.ViewModels
{
    public class RemovedCopiedItems
    {
        public int AdjustmentId { get; set; }
        public int ItemPriority { get; set; }
    }
}

/*
 * Adds a tree type and a tree id to a select item.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentSelectItem :SelectItem
    {
        public TreeType TreeType { get; set; }

        public int TreeId { get; set; }
    }
}

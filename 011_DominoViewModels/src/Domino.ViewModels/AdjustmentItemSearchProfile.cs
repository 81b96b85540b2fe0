/*
 * Extends AdjustmentItemFilters with a list of nodes for a search profile.
 */
using Domino.ViewModels.ViewModels;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentItemSearchProfile: AdjustmentItemFilters
    {
        public List<NodeTinyModel> Nodes { get; set; }
    }
}

/*
 * Result of a recalculation: ids of updated nodes and of updated adjustment items, both lists
 * starting empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class RecalculationResultModel
    {
        public RecalculationResultModel()
        {
            UpdatedNodes = new List<int>();
            UpdatedAdjustmentItems = new List<int>();
        }

        public List<int> UpdatedNodes { get; set; }

        public List<int> UpdatedAdjustmentItems { get; set; }

    }
}

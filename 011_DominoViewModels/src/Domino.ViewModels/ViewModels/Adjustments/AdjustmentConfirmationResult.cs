/*
 * Response that lists the ids that succeeded and those that failed. Both lists start empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentConfirmationResult : CommonResponse
    {
        public AdjustmentConfirmationResult()
        {
            Successful = new List<int>();
            Failed = new List<int>();
        }
        public List<int> Successful { get; set; }
        public List<int> Failed { get; set; }
    }
}

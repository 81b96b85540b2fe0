/*
 * Extends the generic page of AdjustmentViewModel rows with LastPriority and the saved
 * SearchProfiles.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AdjustmentPageModel : PageModel<AdjustmentViewModel>
    {
        public int LastPriority { get; set; }

        public List<SearchProfile> SearchProfiles { get; set; }
    }
}

/*
 * Pairs company choices with trees for report pages. Both lists stay null until a caller sets
 * them.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportCompanieTreeLists
    {
        #region Properties
        public List<SelectItem> Companies { get; set; }

        public List<TreeWithLevelModel> Trees { get; set; }

        #endregion
    }
}

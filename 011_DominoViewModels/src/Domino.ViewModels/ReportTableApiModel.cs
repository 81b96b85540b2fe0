/*
 * A named report table with its list of cell models.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportTableApiModel
    {
        public string Name { get; set; }
        public List<ReportCellApiModel> Cells { get; set; }
    }
}

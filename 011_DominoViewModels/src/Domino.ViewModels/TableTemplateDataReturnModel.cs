/*
 * Returns table template data along with descriptions of its cell bindings, the list starting
 * empty.
 */
using Domino.ViewModels.Utility;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TableTemplateDataReturnModel : ReturnModel<TableTemplateDataViewModel>
    {
        public TableTemplateDataReturnModel()
        {
            CellBindDescriptions = new List<CelLBindDescription>();
        }
        public List<CelLBindDescription> CellBindDescriptions { get; set; }
    }
}

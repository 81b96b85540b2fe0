/*
 * Maps a destination cell address to a source cell address in the template with
 * SourceTableTemplateId.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TableTemplateExcelLinkModel
    {
        public string DestinationCellAddress { get; set; }
        public int SourceTableTemplateId { get; set; }
        public string SourceCellAddress { get; set; }

    }
}

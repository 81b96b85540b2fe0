/*
 * Integer select item that carries a template table type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ReportTemplateWithTypeSelectItem : CommonSelectItem<int>
    {
        public TemplateTableType TableTemplateType { get; set; }
    }
}

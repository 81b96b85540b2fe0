/*
 * Selection entry for a report template, listing its id, title, table type and the charts attached
 * to it.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class ReportTemplateSelectItem
    {
        public ReportTemplateSelectItem()
        {
            // Charts starts empty, so HasChart is false until charts are added.
            Charts = new List<CommonSelectItem<string>>();
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }
        public List<CommonSelectItem<string>> Charts { get; set; }
        /// <summary>
        /// False for a null or an empty Charts list.
        /// </summary>
        public bool HasChart => Charts != null && Charts.Any();
    }
}

/*
 * Upload model for importing report templates, with a list of names required by INameListHolder.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class ImportReportTemplateModel : UploadFileModel, INameListHolder
    {
        /// <summary>
        /// NameList starts as an empty list, so a newly built model never holds null there.
        /// </summary>
        public ImportReportTemplateModel()
        {
            NameList = new List<string>();
        }

        public List<string> NameList { get; set; }
    }
}

/*
 * Returns loaded table template data together with bind errors as key-value pairs, the error list
 * starting empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportLoadingModel : ReturnModel<TableTemplateDataViewModel>
    {
        public ReportLoadingModel()
        {
            BindErrors = new List<KeyValuePair>();
        }

        public List<KeyValuePair> BindErrors { get; set; }
    }
}

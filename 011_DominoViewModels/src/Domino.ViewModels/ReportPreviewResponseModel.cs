/*
 * Preview response of dynamic report cells, with indices of hidden rows and columns and a bind
 * error list that starts empty.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ReportPreviewResponseModel : ResponseModel<DynamicReportCell>
    {
        public ReportPreviewResponseModel()
        {
            BindErrors = new List<KeyValuePair>();
        }
        public List<int> HiddenRows { get; set; }
        public List<int> HiddenCols { get; set; }
        public List<KeyValuePair> BindErrors { get; set; }


    }
}

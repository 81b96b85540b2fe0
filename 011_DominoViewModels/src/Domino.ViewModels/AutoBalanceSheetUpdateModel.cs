/*
 * Carries an upload request for an automatic balance sheet update. It adds the period, sheet,
 * company type and a list of file addresses to UploadFileModel.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class AutoBalanceSheetUpdateModel : UploadFileModel
    {
        #region Constructors
        /// <summary>
        /// After construction, FileAddressList is an empty list and never null.
        /// </summary>
        public AutoBalanceSheetUpdateModel() => FileAddressList = new List<string>();
        #endregion
        #region Properties
        public int PeriodId { get; set; }

        public int SheetId { get; set; }

        public List<string> FileAddressList { get; set; }

        public CompanyType CompanyType { get; set; }
        #endregion
    }
}

/*
 * Filter that adds sheet, tree and period ids to the base FilterModel.
 */
namespace Domino.ViewModels
{
    public class BalanceDataExcelModel : FilterModel
    {
        #region  Properties
        public int SheetId { get; set; }

        public int TreeId { get; set; }

        public int PeriodId { get; set; }
        #endregion
    }
}

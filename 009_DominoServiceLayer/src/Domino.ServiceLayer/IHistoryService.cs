/*
 * Declares adding history entries and reading the history held for one period.
 */
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public interface IHistoryService
    {
        #region General actions
        void Create(HistoryAddModel model);
        #endregion

        #region Get 
        PeriodHistoryListModel GetPeriodHistory(int periodId);
        #endregion
    }
}

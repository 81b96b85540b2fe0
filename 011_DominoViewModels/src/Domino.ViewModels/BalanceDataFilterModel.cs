/*
 * Extends FilterModel with sheet, tree and period ids. It also derives flags that decide how
 * balance data is sorted, paged and returned.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System;


namespace Domino.ViewModels
{
    /*Used for balanceData and balance report pages
     */
    public class BalanceDataFilterModel : FilterModel,INameHolder
    {
        #region Properties
        public int SheetId { get; set; }
        public int? TreeId { get; set; }

        public int PeriodId { get; set; }

        public bool ForExcel { get; set; }
        /// <summary>
        /// A TreeId that is null, zero or negative means the request is not a report.
        /// </summary>
        public bool IsReport => TreeId.HasValue && TreeId.Value > 0;

        #endregion

        #region Settings
        public string Name { get; set; }
        public BalanceDataFilterType BalanceDataFilterType => FilterType.ParseEnum(BalanceDataFilterType.Mapping);

        /// <summary>
        /// The check is case-sensitive, so SortProperty "nodeCode" gives true. A null SortProperty
        /// throws here.
        /// </summary>
        public bool SortingWithDelay => SortProperty.StartsWith("node");

        /// <summary>
        /// Paging is delayed when sorting by a node column or when the parsed filter is Mapped or
        /// NotMapped. For example, SortProperty "nodeCode" makes both this flag and ReturnAll true.
        /// </summary>
        public bool PagingWithDelay
            =>
                SortingWithDelay || BalanceDataFilterType == BalanceDataFilterType.NotMapped ||
                BalanceDataFilterType == BalanceDataFilterType.Mapped;

        /// <summary>
        /// True when every row must be fetched, either for an Excel export or because paging is
        /// delayed.
        /// </summary>
        public bool ReturnAll => ForExcel || PagingWithDelay;
        #endregion
    }
}

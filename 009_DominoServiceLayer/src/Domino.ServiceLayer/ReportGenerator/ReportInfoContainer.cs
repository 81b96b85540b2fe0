/*
 * Builds the list of cell descriptions for a report header from two fixed tables that map a
 * position key to a cell type. Entries from the first table appear once each, whatever the periods
 * are. The second table is repeated for every comparative period, and each copy is tagged with
 * that period's order. GetDefaultList fills in default texts and then sorts the result, while
 * GetList also uses the amount type and returns entries in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels;
using Domino.CommonResource.Enums;

namespace Domino.ServiceLayer.ReportGenerator
{
    /// <summary>
    /// this class contain some collection
    /// </summary>
    public static class ReportInfoContainer
    {
        /// <summary>
        /// The keys 1, 3, 4, 5, 7 and 9 here, together with 2, 6 and 8 in the second table, cover 1
        /// to 9 without overlap.
        /// </summary>
        private static readonly Dictionary<int, CellInfoType> firstPartDict =
            new Dictionary<int, CellInfoType>()
            {
                {1 ,CellInfoType.StaticText},
                {3 ,CellInfoType.CompanyName},
                {4,CellInfoType.FromDate},
                {5,CellInfoType.ToDate},
                {7,CellInfoType.AmountName},
                {9,CellInfoType.Domino}
            };

        private static readonly Dictionary<int, CellInfoType> secondPartDict =
            new Dictionary<int, CellInfoType>()
            {
                {2,CellInfoType.FromDateTitle},
                {6,CellInfoType.ToDateTitle},
                {8,CellInfoType.ComparisonTitle}
            };

        public static List<CustomReportInfoViewModel> GetDefaultList(
            string companyName, PeriodsCollection periods)
        {
            var list = new List<CustomReportInfoViewModel>();
            CustomReportInfoViewModel tempVM;
            foreach (var item in firstPartDict)
            {
                tempVM = new CustomReportInfoViewModel(item.Key, item.Value);
                tempVM.FillDefaultStaticText(companyName, periods);
                list.Add(tempVM);
            }
            // With two comparative periods, this loop adds 2 × 3 = 6 entries, giving 12 in all.
            foreach (var templatePeriodModel in periods.ComparativePeriods)
            {
                foreach (var item in secondPartDict)
                {
                    tempVM = new CustomReportInfoViewModel(item.Key, item.Value, templatePeriodModel.Order);
                    tempVM.FillDefaultDynamicText(periods);
                    list.Add(tempVM);
                }
            }
            // Order is the first sort key, so entries are grouped by period order, and Value
            // breaks ties within a group.
            return list.OrderBy(x => x.Order).ThenBy(x => x.Value).ToList(); 
        }
        public static List<CustomReportInfoViewModel> GetList(
            string companyName, AmountType amountType, PeriodsCollection periods)
        {
            var list = new List<CustomReportInfoViewModel>();
            CustomReportInfoViewModel tempVM;
            foreach (var item in firstPartDict)
            {
                // Unlike the default list, only the cell type is set here, not the key, and
                // FillText also takes the amount type.
                tempVM = new CustomReportInfoViewModel { CellInfoType = item.Value };
                tempVM.FillText(companyName, amountType, periods);
                list.Add(tempVM);
            }
            foreach (var templatePeriodModel in periods.ComparativePeriods)
            {
                foreach (var item in secondPartDict)
                {
                    tempVM = new CustomReportInfoViewModel(item.Key, item.Value, templatePeriodModel.Order);
                    tempVM.FillDefaultDynamicText(periods);
                    list.Add(tempVM);
                }
            }
            // Returned unsorted, unlike GetDefaultList.
            return list;
        }


    }
}

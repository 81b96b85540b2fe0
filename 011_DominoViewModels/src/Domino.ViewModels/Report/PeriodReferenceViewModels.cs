/*
 * Period view models, built around two holders that keep a list of comparative periods and
 * reconcile it against a newly supplied list, matching entries by Order.
 * AutoSetComparativeListHolder keeps an auto-set flag on each entry, while ComparativeListHolder
 * uses one flag for the whole list. In both holders an Id of 0 marks an entry with no period
 * assigned. Reconciliation handles Ids that are no longer among the available period Ids: the
 * per-entry holder refills them and the whole-list holder sets them to 0. Both drop entries whose
 * Order is above the highest incoming Order. The remaining types carry period, consolidation and
 * summary data.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Linq;

namespace Domino.ViewModels
{
    public class AutoSetComparativeListHolder
    {
        public AutoSetComparativeListHolder()
        {
            ComparativePeriods = new List<AutoSetComparativePeriod>();
        }

        public List<AutoSetComparativePeriod> ComparativePeriods { get; set; }

        /// <summary>
        /// Zeroes the Id of every auto-set entry and leaves manual entries unchanged, so a later
        /// FillAutoSetComparatives can fill them again by Order.
        /// </summary>
        public void EmptyAutoSetComparatives()
        {
            ComparativePeriods.ForEach(a => a.Id = a.AutoSet ? 0 : a.Id);
        }

        /// <summary>
        /// Reconciles the held list with the incoming periods in three passes: refresh Ids by
        /// Order, trim surplus Orders, then add or fill missing Orders. availablePeriods is
        /// consulted only for manual entries.
        /// </summary>
        public void FillAutoSetComparatives(List<ComparativePeriod> comparativePeriods, List<int> availablePeriods)
        {
            foreach (var comparativePeriod in ComparativePeriods)
            {
                if (comparativePeriod.AutoSet)
                {
                    // An auto-set entry takes the Id of the first incoming period with the same
                    // Order, or 0 when that Order is absent.
                    comparativePeriod.Id = comparativePeriods.FirstOrDefault(a => a.Order == comparativePeriod.Order)?.Id ?? 0;
                }
                else
                {
                    // A manual choice that is no longer available becomes an auto-set entry and is
                    // refilled the same way.
                    if (!availablePeriods.Contains(comparativePeriod.Id))
                    {
                        comparativePeriod.AutoSet = true;
                        comparativePeriod.Id = comparativePeriods.FirstOrDefault(a => a.Order == comparativePeriod.Order)?.Id ?? 0;
                    }
                }
            }

            // Trimming runs only when the held list is longer. For example, held Orders 1,2,3
            // against incoming 1,2 give maxima 3 and 2, so Order 3 is removed. Equal counts with
            // different Orders are left as they are.
            if (ComparativePeriods.Count > comparativePeriods.Count)
            {
                var originalLastOrder = ComparativePeriods.Any() ? ComparativePeriods.Max(a => a.Order) : 0;
                var orderAvailable = comparativePeriods.Any() ? comparativePeriods.Max(a => a.Order) : 0;
                if (originalLastOrder > orderAvailable)
                {
                    ComparativePeriods.RemoveAll(a => a.Order > orderAvailable);
                }
            }
            // This check sees the count after trimming. For example, held Order 1 against incoming
            // 1,2,3 adds Orders 2 and 3 as auto-set entries with the incoming Ids. A held entry
            // with Id 0 is filled and marked auto-set, and one with a negative Id is left
            // untouched.
            if (ComparativePeriods.Count < comparativePeriods.Count)
            {
                foreach (var comparativePeriod in comparativePeriods)
                {
                    var item = ComparativePeriods.FirstOrDefault(a => a.Order == comparativePeriod.Order);
                    if (item == null || item.Id <= 0)
                    {
                        if (item == null)
                        {
                            ComparativePeriods.Add(new AutoSetComparativePeriod
                            {
                                Id = comparativePeriod.Id,
                                Order = comparativePeriod.Order,
                                AutoSet = true
                            });
                        }
                        else if (item.Id == 0)
                        {
                            item.Id = comparativePeriod.Id;
                            item.AutoSet = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the list with copies of the incoming periods, all manual because AutoSet
        /// defaults to false.
        /// </summary>
        public void FillWithComparativePeriods(List<ComparativePeriod> comparativePeriods)
        {
            ComparativePeriods = comparativePeriods.Select(a => new AutoSetComparativePeriod
            {
                Order = a.Order,
                Id = a.Id
            }).ToList();
        }

        public void FillAutoSetWithComparativePeriods(List<ComparativePeriod> comparativePeriods)
        {
            ComparativePeriods = comparativePeriods.Select(a => new AutoSetComparativePeriod
            {
                Order = a.Order,
                Id = a.Id,
                AutoSet = true
            }).ToList();
        }

        /// <summary>
        /// Drops manual entries and zeroes the Ids of the auto-set ones; the kept objects are the
        /// same instances, now in a new list.
        /// </summary>
        public void KeepAutoSetComparatives()
        {
            ComparativePeriods = ComparativePeriods.Where(a => a.AutoSet).ToList();
            ComparativePeriods.ForEach(a => a.Id = 0);
        }
    }
    /// <summary>
    /// Whole-list variant: the single AutoSetComparatives flag decides whether the list follows the
    /// incoming periods or is kept and pruned.
    /// </summary>
    public class ComparativeListHolder
    {
        public ComparativeListHolder()
        {
            ComparativePeriods = new List<ComparativePeriod>();
        }
        public bool AutoSetComparatives { get; set; }
        public List<ComparativePeriod> ComparativePeriods { get; set; }

        public void EmptyAutoSetComparatives()
        {
            if (AutoSetComparatives)
            {
                ComparativePeriods.Clear();
            }
        }

        /// <summary>
        /// With the flag set, the holder adopts the caller's list instance itself, so later changes
        /// through either reference affect both. Otherwise held Ids missing from availablePeriods
        /// become 0. Orders above the highest incoming Order are removed when the held list is
        /// longer. Entries are never added here.
        /// </summary>
        public void ReSetComparatives(List<ComparativePeriod> comparativePeriods, List<int> availablePeriods)
        {
            if (AutoSetComparatives)
            {
                ComparativePeriods = comparativePeriods;
                return;
            }
            foreach (var item in ComparativePeriods)
            {
                item.Id = availablePeriods.Contains(item.Id) ? item.Id : 0;
            }

            if (ComparativePeriods.Count > comparativePeriods.Count)
            {
                var originalLastOrder = ComparativePeriods.Any() ? ComparativePeriods.Max(a => a.Order) : 0;
                var orderAvailable = comparativePeriods.Any() ? comparativePeriods.Max(a => a.Order) : 0;
                if (originalLastOrder > orderAvailable)
                {
                    ComparativePeriods.RemoveAll(a => a.Order > orderAvailable);
                }
            }
        }
    }
    /// <summary>
    /// A comparative period with display data such as title, tooltip and state enums; StartDate is
    /// kept as a string.
    /// </summary>
    public class ComparativePeriodViewModel : ComparativePeriod
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public string StartDate { get; set; }
        public string Description { get; set; }
    }
    public class ConsolidatedPeriodModel
    {
        public int Id { get; set; }
        public ConsolidationStep Step { get; set; }
        public ConsolidationStep InitialStep { get; set; }
        public int CompanyId { get; set; }
        public int PeriodId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyEnName { get; set; }
        public bool Exists { get; set; }
        public List<int> CompanyData { get; set; }
    }
    /// <summary>
    /// A consolidation run for a group period: its period list, creator data for ICreatedByInfo,
    /// and separate counts and period lists labeled before and after a step.
    /// </summary>
    public class ConsolidationProcessModel : ICreatedByInfo
    {

        public int GroupPeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public List<ConsolidatedPeriodModel> PeriodList { get; set; }
        public string PeriodTitle { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }

        public int PeriodCountBefore { get; set; }
        public int PeriodCountAfter { get; set; }

        public List<ConsolidatedPeriodModel> PeriodsStepBefore { get; set; }
        public List<ConsolidatedPeriodModel> PeriodsStepAfter { get; set; }
    }
    public class ConsolidationProcessStep
    {
        public string Description { get; set; }
        public bool Done { get; set; }
    }
    /// <summary>
    /// Base period reference: the holders above match on Order, and an Id of 0 means no period is
    /// assigned.
    /// </summary>
    public class ComparativePeriod : IComparativePeriod
    {
        public int Order { get; set; }
        public int Id { get; set; }
    }
    public class AutoSetComparativePeriod : ComparativePeriod
    {
        public bool AutoSet { get; set; }
    }

    /// <summary>
    /// Each ReportTemplates entry is an int array; the list starts empty.
    /// </summary>
    public class PeriodCopySummary
    {
        public PeriodCopySummary()
        {
            ReportTemplates = new List<int[]>();
        }

        public List<int[]> ReportTemplates { get; set; }
    }
    public class PeriodSummaryModel
    {
        public PeriodSummaryModel()
        {
            TableTemplates = new List<TableTemplateInfoModel>();
        }
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// SubmittedMagazine is skipped when serializing and deserializing JSON.
        /// </summary>
        [JsonIgnore]
        public string SubmittedMagazine { get; set; }
        public string MagazineFileCode { get; set; }
        public string MagazineTitle { get; set; }
        public List<TableTemplateInfoModel> TableTemplates { get; set; }
    }
}

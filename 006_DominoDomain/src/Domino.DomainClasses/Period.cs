/*
 * Accounting period entity whose comparative periods and copy summary are held as JSON strings and
 * parsed on each read. InitializePeriod derives the title from StartDate and TimeEnd, so both
 * dates must be set before it is called. UpdateComparatives writes the comparatives back in Order
 * sequence.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json;
using SortHelper.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;


namespace Domino.DomainClasses
{
    public class Period : CreateInfoBase, ISqlEntity
    {
        [DefaultSortProperty]
        public int Id { get; set; }
        public string Title { get; set; }
        public int FirstComparativePeriod { get; set; }
        public int SecondComparativePeriod { get; set; }
        public int ThirdComparativePeriod { get; set; }
        public string Comparatives { get; set; }
        public int? GroupPeriod { get; set; }
        public int ReferencePeriod { get; set; }
        public string TreeTable { get; set; }
        public StateType StateType { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public SubmitState SubmitState { get; set; }
        public bool Closed { get; set; }
        public bool Archived { get; set; }
        public bool ComparativeWarning { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Description { get; set; }
        public string SubmittedMagazine { get; set; }
        public string CopySummary { get; set; }
        public string UserId { get; set; }
        public int CategoryId { get; set; }


        [NotMapped]
        public string Tooltip
        {
            // Joins the FaName resource text of the period state, type and audit state with " - "
            // separators.
            get { return PeriodState.GetResourceField().FaName + " - " + PeriodType.GetResourceField().FaName + " - " + AuditState.GetResourceField().FaName; }
        }

        [NotMapped]
        public PeriodCopySummary PeriodCopySummary
        {
            get
            {
                // A null, empty or whitespace CopySummary yields a fresh PeriodCopySummary rather
                // than null, so callers can read its members without a null check.
                return
                    !string.IsNullOrWhiteSpace(CopySummary)
                        ? JsonConvert.DeserializeObject<PeriodCopySummary>(CopySummary)
                        : new PeriodCopySummary();
            }
        }

        [NotMapped]
        public List<ComparativePeriod> ComparativePeriods
        {
            get { return Comparatives.ListFromJson<ComparativePeriod>(); }
        }


        public void InitializePeriod()
        {
            SetTitle();
            // State is forced to OpenedAndActive and SubmitWip, and the period is marked not
            // closed, overwriting any values already present.
            StateType = StateType.OpenedAndActive;
            SubmitState = SubmitState.SubmitWip;
            Closed = false;
        }

        private void SetTitle()
        {
            var isLeapYear = StartDate.IsLeapYear();
            var Days = StartDate.DaysBetween(TimeEnd);
            var fromTo = TimeEnd.ToPersianDate(true);
            // A span of 366 days from a leap-year start, or 365 days otherwise, counts as a full
            // year: a non-leap start with DaysBetween returning 365 gives FinancialYear followed
            // by the end date in Persian form.
            if ((isLeapYear && Days == 366) || (!isLeapYear && Days == 365))
            {
                Title = Titles.FinancialYear + fromTo;
                return;
            }
            var months = StartDate.MonthBetween(TimeEnd);
            // Otherwise a span of 1 to 12 months uses that month count's description; for example,
            // 3 months gives the MonthNumber 3 description, a space, FinancialMonth and the end
            // date. Any other count falls back to FinancialPeriod.
            Title = (months >= 1 && months <= 12)
                ? ((MonthNumber)months).GetDescription() + " " + Titles.FinancialMonth + fromTo
                : Titles.FinancialPeriod + fromTo;
        }

        public void UpdateComparatives(List<ComparativePeriod> comparativePeriods)
        {
            // Entries are sorted by Order before serializing; a null or empty list stores an empty
            // string instead of a JSON array.
            Comparatives = comparativePeriods != null && comparativePeriods.Any()
                ? comparativePeriods.OrderBy(a => a.Order).ToList().ListToJson()
                : string.Empty;
        }

    }
}

/*
 * Flat description of a period for IPeriodInfo: id, title, state fields, closed and archived
 * flags, dates, reference period, tooltip, description and a Selected flag.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class PeriodInfo: IPeriodInfo
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public StateType StateType { get; set; }

        public SubmitState SubmitState { get; set; }

        public bool Closed { get; set; }

        public bool Archived { get; set; }

        /// <summary>
        /// TimeEnd and StartDate are DateTime values here, while PeriodSelectItem and
        /// ConfirmedPeriod hold StartDate as a string.
        /// </summary>
        public DateTime TimeEnd { get; set; }

        public int ReferencePeriod { get; set; }

        public DateTime StartDate { get; set; }

        public string Tooltip { get; set; }

        public PeriodState PeriodState { get; set; }

        public PeriodType PeriodType { get; set; }

        public AuditState AuditState { get; set; }

        public string Description { get; set; }

        public bool Selected { get; set; }

    }
}

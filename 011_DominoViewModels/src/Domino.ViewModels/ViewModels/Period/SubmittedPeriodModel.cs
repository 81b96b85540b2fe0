/*
 * Submitted period with its states, end date and owning company, plus a Companies list that the
 * constructor starts empty.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using System;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class SubmittedPeriodModel
    {
        public SubmittedPeriodModel()
        {
            Companies = new List<OwnershipViewModel>();
        }
        public int Id { get; set; }
        public string Title { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public SubmitState SubmitState { get; set; }
        public DateTime TimeEnd { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Each entry is an OwnershipViewModel tree, so it can carry nested companies of its own.
        /// </summary>
        public List<OwnershipViewModel> Companies { get; set; }
    }
}

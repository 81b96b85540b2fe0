/*
 * Extends FilterModel for submitted periods in a group. SubmitState and CompanyId are nullable and
 * can be left unset.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class SubmittedPeriodsFilterModel : FilterModel
    {
        public int GroupId { get; set; }
        public SubmitState? SubmitState { get; set; }
        public int? CompanyId { get; set; }
        public DateTime EndDate { get; set; }
        public int GroupPeriodId { get; set; }
        public int ReferencePeriod {get;set;}

    }
}

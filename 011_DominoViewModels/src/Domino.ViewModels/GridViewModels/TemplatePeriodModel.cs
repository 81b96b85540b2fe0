/*
 * Describes one comparative period: its Order, Id, Title, end time and a list of CompanyPeriod
 * entries, exposed through IComparativePeriod.
 */
using System;
using System.Collections.Generic;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class TemplatePeriodModel : IComparativePeriod
    {
        public int Order { get; set; }
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime TimeEnd { get; set; }
        public List<CompanyPeriod> ConsolidatedPeriods { get; set; }
    }
}

/*
 * Period shape for the API with id, title, dates, company id and name, and comparative periods.
 * The constructor starts the ComparativePeriods list empty.
 */
using Domino.ViewModels.Contracts;
using Domino.CommonResource.Contracts;
using System.Collections.Generic;
using Domino.ViewModels.Validators;
using System;

namespace Domino.ViewModels
{
    public class PeriodApiModel
    {
        public PeriodApiModel()
        {
            ComparativePeriods = new List<ComparativePeriod>();
        }
        public int Id { get; set; }
        public string Title { get; set; }

        public List<ComparativePeriod> ComparativePeriods { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime TimeEnd { get; set; }
        public int CompanyId { get; set; }
        public string CompanyName { get; set; }
    }
}

/*
 * Values for checking that a period is unique within a company: id, start and end dates, and the
 * period, audit and type states.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class PeriodUniquenessCheckModel
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public PeriodState PeriodState { get; set; }
        public AuditState AuditState { get; set; }
        public PeriodType PeriodType { get; set; }
    }
}

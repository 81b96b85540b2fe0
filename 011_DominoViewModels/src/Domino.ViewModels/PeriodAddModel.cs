/*
 * Holds the fields for creating a period, validated by PeriodAddValidator through the
 * FluentValidation Validator attribute. The creator ids and Title come from two shared contracts.
 * PeriodCopyModel and PeriodViewModel inherit every field here.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;

namespace Domino.ViewModels
{
    [Validator(typeof(PeriodAddValidator))]
    public class PeriodAddModel : ICreatedByInfo, ITitleHolder
    {
        public string Title { get; set; }
        public int? GroupPeriod { get; set; }
        public int ReferencePeriod { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime TimeEnd { get; set; }
        public string Description { get; set; }
        public PeriodState PeriodState { get; set; }
        public PeriodType PeriodType { get; set; }
        public AuditState AuditState { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public bool IsRootCompany { get; set; }
    }
}

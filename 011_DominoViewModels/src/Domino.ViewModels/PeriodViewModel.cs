/*
 * Full view of a stored period. It adds an Id, state fields and flags to the PeriodAddModel
 * fields, is validated by PeriodViewModelValidator, and meets IAddedEntityModel through Added.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;

namespace Domino.ViewModels
{
    [ResourceClass]
    [Validator(typeof(PeriodViewModelValidator))]
    public class PeriodViewModel : PeriodAddModel, IAddedEntityModel
    {
        public int Id { get; set; }
        public StateType StateType { get; set; }
        public SubmitState SubmitState { get; set; }
        public bool Closed { get; set; }
        public bool Archived { get; set; }
        public bool ComparativeWarning { get; set; }
        public string SubmittedMagazine { get; set; }
        public DateTime TimeCreated { get; set; }
        public bool Added { get; set; }
    }
}

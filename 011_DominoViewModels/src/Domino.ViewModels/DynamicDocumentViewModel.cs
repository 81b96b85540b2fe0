/*
 * Extends the add model with the id, state, item count, folder name, creation time and calculation
 * state of an existing document, checked by its own validator.
 */
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;

namespace Domino.ViewModels
{
  [Validator(typeof(DynamicDocumentViewModelValidator))]
  public class DynamicDocumentViewModel : DynamicDocumentAddModel, IAddedEntityModel
  {
    public string Id { get; set; }

    public StateType StateType { get; set; }

    public int ItemsCount { get; set; }

    public string FolderName { get; set; }

    public DateTime TimeCreated { get; set; }

    public DocumentCalculationState DocumentCalculationState { get; set; }

    /// <summary>
    /// Null when no last calculation date is set.
    /// </summary>
    public DateTime? LastCalculationDate { get; set; }

    public bool Added { get; set; }
  }
}

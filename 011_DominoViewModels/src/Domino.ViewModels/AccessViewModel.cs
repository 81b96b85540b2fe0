/*
 * Extends the access input with an id, a creation time and an Added flag. It carries its own
 * Validator attribute, which names AccessViewModelValidator, and it resets Permissions to an empty
 * list.
 */
using Domino.CommonResource.Attributes;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [Validator(typeof(AccessViewModelValidator))]
    [ResourceClass]
    public class AccessViewModel : AccessAddModel, IAddedEntityModel
    {
        public AccessViewModel()
        {
            Permissions = new List<PermissionViewModel>();
        }
        public int Id { get; set; }
        public DateTime TimeCreated { get; set; }
        public bool Added { get; set; }
    }
}

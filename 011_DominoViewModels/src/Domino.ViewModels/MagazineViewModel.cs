/*
 * A magazine as shown after saving: the add model plus an id, creation time, folder name and the
 * Added flag of IAddedEntityModel, validated by MagazineViewModelValidator.
 */
using Domino.CommonResource.Attributes;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System;

namespace Domino.ViewModels
{
    [Validator(typeof(MagazineViewModelValidator))]
    [ResourceClass]
    public class MagazineViewModel : MagazineAddModel, IAddedEntityModel
    {
        public int Id { get; set; }

        public DateTime TimeCreated { get; set; }
        public string FolderName { get; set; }
        public bool Added { get; set; }

    }
}

/*
 * Form definition with a priority, title, archive flag and its fields. The creator details and
 * IsRootCompany are JsonIgnore, so they can only be set in code, not taken from a request.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    using Domino.CommonResource.Contracts;
    using Domino.ViewModels.Contracts;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    using Newtonsoft.Json;
    [Validator(typeof(FormViewModelValidator))]
    public class FormViewModel : ICreatedByInfo, ITitleHolder, IAddedEntityModel
    {
        /// <summary>
        /// The constructor does nothing, so Fields stays null until assigned.
        /// </summary>
        public FormViewModel()
        {
        }
        public int Id { get; set; }

        public int Priority { get; set; }

        public string Title { get; set; }

        public bool Archived { get; set; }

        public List<FormFieldViewModel> Fields { get; set; }

        [JsonIgnore]
        public string CreatedByUserId { get; set; }

        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }

        [JsonIgnore]
        public bool IsRootCompany { get; set; }

        public bool Added { get; set; }
    }
}

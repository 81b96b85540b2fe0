/*
 * Holds the input for creating an access: its name, type, description, creator info and
 * permissions. The Validator attribute ties it to AccessAddValidator for FluentValidation.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [Validator(typeof(AccessAddValidator))]
    public class AccessAddModel : ICreatedByInfo, INameHolder
    {
        /// <summary>
        /// Permissions starts as an empty list, so callers can add to it without creating one
        /// first.
        /// </summary>
        public AccessAddModel()
        {
            Permissions = new List<PermissionViewModel>();
        }
        public string Name { get; set; }
        public AccessType AccessType { get; set; }
        public string Description { get; set; }
        public int CreatedByCategoryId { get; set; }
        public string CreatedByUserId { get; set; }
        public IList<PermissionViewModel> Permissions { get; set; }
    }
}

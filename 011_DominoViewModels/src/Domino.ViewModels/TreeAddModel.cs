/*
 * Add request for a new tree, holding its name, description, pattern, folder, tree, account and
 * currency types, and creation info; it is validated by TreeAddModelValidator.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Validators.AddModelValidators;
using FluentValidation.Attributes;
using System;


namespace Domino.ViewModels
{
    [Validator(typeof(TreeAddModelValidator))]
    public class TreeAddModel : IdHolderModel<int>, ICreatedByInfo, ITimeCreated, INameHolder
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Pattern { get; set; }
        public int? FolderId { get; set; }
        public TreeType TreeType { get; set; }
        public AccountType AccountType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public DateTime TimeCreated { get; set; }
        /// <summary>
        /// True for Mapping, BalanceSheet, Leaf, Account and Normal trees, the same five types that
        /// TreeViewModel.IsInheritable checks. Unlike that one, this property has no JsonIgnore, so
        /// Json.NET writes it.
        /// </summary>
        public bool IsInheritable
        {
            get { return TreeType == TreeType.Mapping || TreeType == TreeType.BalanceSheet || TreeType == TreeType.Leaf || TreeType == TreeType.Account || TreeType == TreeType.Normal; }
        }
    }
}

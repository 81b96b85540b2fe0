/*
 * Tree data exchanged with clients and validated by UpdateTreeViewModelValidator, covering code,
 * name, type settings, folder and creation info. Two computed flags classify the tree type and are
 * kept out of JSON.
 */
using Domino.ViewModels.Contracts;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;
using Newtonsoft.Json;
using Domino.CommonResource.Enums;
using SortHelper.Attributes;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
    [Validator(typeof(UpdateTreeViewModelValidator))]
    public class TreeViewModel : ICreatedByInfo,INameHolder
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Pattern { get; set; }
        public int Priority { get; set; }
        public int? FolderId { get; set; }
        public TreeType TreeType { get; set; }
        public ValueType ValueType { get; set; }
        public AccountType AccountType { get; set; }
        public AssignmentType AssignmentType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public NodeTemplate NodeTemplate { get; set; }
        [AlternativeSortProperty("FolderId")]
        public string FolderName { get; set; }
        public int CreatedByCategoryId { get; set; }
        /// <summary>
        /// Json.NET skips the creator's user id in both directions, while CreatedByCategoryId is
        /// still sent.
        /// </summary>
        [JsonIgnore]
        public string CreatedByUserId { get; set; }
        public bool HasChildren { get; set; }
        public int ChangeCount { get; set; }
        /// <summary>
        /// Serialized under the short key ad.
        /// </summary>
        [JsonProperty("ad")]
        public bool Added { get; set; }

        [JsonIgnore]
        public bool IsInheritable
        {
            get { return TreeType == TreeType.Account || TreeType == TreeType.Normal || TreeType == TreeType.BalanceSheet || TreeType == TreeType.Mapping || TreeType == TreeType.Leaf; }
        }
        /// <summary>
        /// The mappable types BalanceSheet, Mapping and Leaf are a subset of the inheritable ones,
        /// so any mappable tree is also inheritable, and editing either list changes that relation.
        /// </summary>
        [JsonIgnore]
        public bool IsMappable
        {
            get { return TreeType == TreeType.BalanceSheet || TreeType == TreeType.Mapping || TreeType == TreeType.Leaf; }
        }
    }
}

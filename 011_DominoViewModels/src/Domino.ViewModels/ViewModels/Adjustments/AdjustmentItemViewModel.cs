/*
 * Adjustment item as shown to the user. It builds on AdjustmentItemAddModel and adds node details,
 * company and adjustment names, and flags that say whether the item can be edited, removed or have
 * its state type changed. It also holds creditor and debtor values already formatted as strings.
 * AdjustmentItemViewModelValidator checks it through the FluentValidation attribute.
 */
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using SortHelper;
using Newtonsoft.Json;
using System;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;

namespace Domino.ViewModels
{
    [Validator(typeof(AdjustmentItemViewModelValidator))]
    public class AdjustmentItemViewModel : AdjustmentItemAddModel, IAddedEntityModel, ILastEditInfoViewModel, ILastEditInfo
    {
        public bool Ineffective { get; set; }
        public StateType StateType { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public AccountType NodeAccountType { get; set; }
        public string Path { get; set; }
        public string CompanyName { get; set; }
        public bool IsForNode { get; set; }
        public bool Added { get; set; }
        public string CreatedByUser { get; set; }
        public string AdjustmentName { get; set; }
        public bool Editable { get; set; }
        public bool Removable { get; set; }
        public bool StateTypeEditable { get; set; }
        public string DisplayCreditor { get; set; }
        public string DisplayDebtor { get; set; }
        /// <summary>
        /// The editor's id is kept out of JSON, while LastEditorName and LastEditTime are still
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public string LastEditor { get; set; }
        public DateTime? LastEditTime { get; set; }
        public string LastEditorName { get; set; }
    }
}

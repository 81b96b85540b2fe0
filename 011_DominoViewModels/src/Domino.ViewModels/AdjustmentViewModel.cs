/*
 * Represents one adjustment as shown and edited in the UI. It adds identity, state, confirmation,
 * display names and last-edit details to the fields of AdjustmentAddModel. The Validator attribute
 * ties the class to AdjustmentAddValidator under FluentValidation. Newtonsoft.Json leaves out
 * every property marked JsonIgnore, so those values stay on the server side.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System;
using System.Collections.Generic;
using FluentValidation.Attributes;
using Domino.ViewModels.Validators;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    [Validator(typeof(AdjustmentAddValidator))]
    public class AdjustmentViewModel : AdjustmentAddModel, IAddedEntityModel, ILastEditInfoViewModel
    {
        #region Constructors
        /// <summary>
        /// Starts Tags as an empty list, so TagsToDisplay yields an empty string rather than
        /// throwing when no tags are set.
        /// </summary>
        public AdjustmentViewModel() => Tags = new List<string>();
        #endregion
        #region Properties

        public int Id { get; set; }

        public StateType StateType { get; set; }

        public ConfirmationState ConfirmationState { get; set; }

        public bool Ineffective { get; set; }

        public int ItemsCount { get; set; }

        public string FolderName { get; set; }

        public string CreateByUser { get; set; }

        public string ConfirmByUser { get; set; }

        public string TreeName { get; set; }

        public string DefaultCompanyName { get; set; }

        public string BalanceSheetName { get; set; }

        public bool Added { get; set; }

        public DateTime? LastEditTime { get; set; }

        public string LastEditorName { get; set; }

        [JsonIgnore]
        public List<int> TagList { get; set; }

        [JsonIgnore]
        public string ConfirmedByUserId { get; set; }

        [JsonIgnore]
        public string LastEditor { get; set; }

        /// <summary>
        /// Joins the tags with " - ". For example, tags "A" and "B" give "A - B".
        /// </summary>
        [JsonIgnore]
        public string TagsToDisplay => string.Join(" - ", Tags);

        #endregion
    }
}

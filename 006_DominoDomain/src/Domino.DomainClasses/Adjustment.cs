/*
 * Entity for an adjustment document in a period, tied to a tree and a folder and owning a
 * collection of AdjustmentItem rows. Tags are stored as a JSON string: TagList reads them as a
 * list of ints and UpdateTags writes them. CompleteNewModel sets the starting states for a new
 * record, and UpdateModel copies the editable fields from an AdjustmentViewModel.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using SortHelper.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Domino.DomainClasses
{
    public class Adjustment : ICreatedByInfo, IIntegralIdHolder, ITitleHolder, ILastEditInfo, IPriorityHolder, ISqlEntity
    {
        public int Id { get;  set; }
        public int PeriodId { get;  set; }
        public int TreeId { get; set; }
        public int Code { get; set; }
        public int Priority { get; set; }
        [AliasSortProperty("folderName")]
        public int FolderId { get; set; }
        public string Title { get; set; }
        public StateType StateType { get; set; }
        public ConfirmationState ConfirmationState { get; set; }
        public TreeType TreeType { get; set; }
        public bool Ineffective { get; set; }
        public string Description { get; set; }
        public string ConfirmedByUserId { get; set; }
        public string CreatedByUserId { get;  set; }
        public int CreatedByCategoryId { get;  set; }
        public DateTime TimeCreated { get; set; }
        public string Tags { get; set; }
        public int? BalanceSheetId { get; set; }
        public int? DefaultCompanyId { get; set; }
        public string LastEditor { get; set; }
        public DateTime? LastEditTime { get; set; }
        public virtual ICollection<AdjustmentItem> AdjustmentItems { get; set; }

        //NotMapped
        [NotMapped]
        public List<int> TagList
        {
            get
            {
                // Parsed anew on each read, so changes to the returned list are not saved unless
                // the list is passed back through UpdateTags.
                return JsonConverter.ListFromJson<int>(Tags);
            }
        }
        /// <summary>
        /// Sets the defaults for a newly created adjustment: finalized, unconfirmed and effective.
        /// All other fields are left as they are.
        /// </summary>
        public void CompleteNewModel()
        {
            StateType = StateType.Finalized;
            ConfirmationState = ConfirmationState.Unconfirmed;
            Ineffective = false;
        }

        public void UpdateModel(AdjustmentViewModel model)
        {
            Title = model.Title;
            Description = model.Description;
            TreeId = model.TreeId;
            TreeType = model.TreeType;
            // A null FolderId in the view model becomes 0.
            FolderId = model.FolderId.GetValueOrDefault();
            TimeCreated = model.TimeCreated;
            Code = model.Code;
            LastEditor = model.LastEditor;
            LastEditTime = model.LastEditTime;
            // BalanceSheetId is replaced only for group companies on a financial statement tree,
            // and DefaultCompanyId only for simple companies; in other cases the stored values are
            // kept.
            if (model.CompanyType == CompanyType.Group && model.TreeType == TreeType.FinancialStatementTree)
            {
                BalanceSheetId = model.BalanceSheetId;
            }
            if (model.CompanyType == CompanyType.Simple)
            {
                DefaultCompanyId = model.DefaultCompanyId;
            }
        }
        public void UpdateTags(List<int> tags)
        {
            // An empty list is stored as an empty string rather than as a JSON array; a null list
            // throws on Any().
            Tags = tags.Any() ? JsonConverter.ListToJson(tags) : string.Empty;
        }
    }
}

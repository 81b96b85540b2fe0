/*
 * Table template data sent to clients, carrying identity, layout defaults, folder, priority, lock
 * state and creation details. It implements the added, title, lockable and lock-by-user contracts,
 * and FluentValidation's Validator attribute ties it to TableTemplateViewModelValidator.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using Newtonsoft.Json;
using System;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;


namespace Domino.ViewModels
{
    [ResourceClass]
    [Validator(typeof(TableTemplateViewModelValidator))]
    public class TableTemplateViewModel : UploadFileModel , IAddedEntityModel, ITitleHolder, ILockableEntity, ILockByUserInfo
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public TemplateTableType TemplateTableType { get; set; }
        public int Code { get; set; }
        public int DefaultRowNumber { get; set; }
        public int DefaultColumnNumber { get; set; }
        public AccountType? AccountType { get; set; }
        public PaperSize PaperSize { get; set; }
        public int? FolderId { get; set; }
        public string FolderName { get; set; }
        public int Priority { get; set; }
        public bool HasContent { get; set; }
        /// <summary>
        /// In JSON this flag is written and read under the key editable, and the boolean value
        /// itself is passed through as it is.
        /// </summary>
        [JsonProperty("editable")]
        public bool Locked { get; set; }
        /// <summary>
        /// Json.NET skips LockTime both when writing and when reading, so it is set only in code.
        /// </summary>
        [JsonIgnore]
        public DateTime? LockTime { get; set; }
        public string LockedByUserId { get; set; }
        public string LockedBy { get; set; }
        public int PeriodId { get; set; }
        public DateTime TimeCreated { get; set; }
        public int CreatedByCategoryId { get; set; }
        public string CreatedByUserId { get; set; }
        public bool Added { get; set; }
    }



}

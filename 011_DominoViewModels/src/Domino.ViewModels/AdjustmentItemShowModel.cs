/*
 * Display row for an adjustment item, carrying node, company, adjustment, state, edit-permission
 * and last-edit details. Raw amounts stay out of JSON. Creditor and Debtor are formatted with 2
 * digits on each read, and DecimalWithSeparator supplies the separator argument, so it must be set
 * before the row is serialized.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using SortHelper.Attributes;
using System;

namespace Domino.ViewModels
{
    public class AdjustmentItemShowModel : IExcelDataModel, IAddedEntityModel, IAmountHolder, ILastEditInfoViewModel, ILastEditInfo, IPriorityHolder
    {
        public AdjustmentItemType AdjustmentItemType { get; set; }
        public int Id { get; set; }
        public int? Code { get; set; }
        public int AdjustmentId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public string Description { get; set; }
        public AccountType AccountType { get; set; }
        public int? CompanyId { get; set; }
        [JsonIgnore]
        public decimal BaseCreditor { get; set; }
        [JsonIgnore]
        public decimal BaseDebtor { get; set; }
        /// <summary>
        /// The attribute names BaseCreditor, the raw decimal behind this text, as the property to
        /// sort on in place of the formatted string.
        /// </summary>
        [AlternativeSortProperty("BaseCreditor")]
        public string Creditor => BaseCreditor
            .DecimalToShowFormat(2, DecimalWithSeparator);
        [AlternativeSortProperty("BaseDebtor")]
        public string Debtor => BaseDebtor
            .DecimalToShowFormat(2, DecimalWithSeparator);
        public int Priority { get; set; }
        public bool Ineffective { get; set; }
        public StateType StateType { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public string Path { get; set; }
        public string CompanyName { get; set; }
        public bool IsForNode { get; set; }
        public bool Added { get; set; }
        public string CreatedByUser { get; set; }
        public string CreatedByUserId { get; set; }
        public string AdjustmentName { get; set; }
        public string AdjustmentCode { get; set; }
        /// <summary>
        /// Editable, Removable and StateTypeEditable are plain flags set by whoever builds the row;
        /// nothing in this class computes them.
        /// </summary>
        public bool Editable { get; set; }
        public bool Removable { get; set; }
        public bool StateTypeEditable { get; set; }
        
        public bool DecimalWithSeparator { get; set; }
        public DateTime? LastEditTime { get; set; }
        public string LastEditorName { get; set; }
        /// <summary>
        /// LastEditor stays out of JSON; only LastEditorName is sent.
        /// </summary>
        [JsonIgnore]
        public string LastEditor { get; set; }
    }
}

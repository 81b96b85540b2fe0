/*
 * One history entry for IHistoryModel. The parameterless constructor leaves every field at its
 * default, and the other constructor fills in the record, table, company and user.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class HistoryAddModel : IHistoryModel
    {
        public HistoryAddModel()
        {
        }

        /// <summary>
        /// companyId is stored as CreatedByCategoryId; OperationType, TimeCreated, Closed,
        /// SubmitState and Description keep their defaults until set.
        /// </summary>
        public HistoryAddModel(int recordId, TableName tableName, int companyId, string userId)
        {
            RecordId = recordId;
            TableName = tableName;
            CreatedByCategoryId = companyId;
            CreatedByUserId = userId;
        }

        #region IHistoryModel Members

        public TableName TableName { get; set; }
        public OperationType OperationType { get; set; }
        public bool? Closed { get; set; }
        public SubmitState? SubmitState { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public DateTime TimeCreated { get; set; }
        public int RecordId { get; set; }
        public string Description { get; set; }

        #endregion
    }

}

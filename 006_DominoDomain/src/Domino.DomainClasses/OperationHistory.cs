/*
 * Log entry for one operation on a record, holding the table name, operation type, creating user
 * and category, time and a free-text description; Closed and SubmitState are nullable, so an entry
 * may leave them unset.
 */
using System;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.DomainClasses
{
    public class OperationHistory : IHistoryModel
    {
        public int Id { get; set; }
        public TableName TableName { get; set; }
        public OperationType OperationType { get; set; }
        public bool? Closed { get; set; }
        public SubmitState? SubmitState { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public DateTime TimeCreated { get; set; }

        public int RecordId { get; set; }
        public string Description { get; set; }
    }
}

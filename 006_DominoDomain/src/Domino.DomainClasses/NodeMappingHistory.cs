/*
 * History row recording one source-to-destination node mapping in a period and tree, with the
 * approach used and an error type; NodeMappingHistoryDetails exposes the source and error as a
 * one-item list.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System.Linq;

namespace Domino.DomainClasses
{
    public class NodeMappingHistory : ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int DestinationNodeId { get; set; }
        public int SourceNodeId { get; set; }
        public MappingApproach MappingApproach { get; set; }
        public NodeMappingErrorType ErrorType { get; set; }

        /// <summary>
        /// The source node and error of this row as details (stored in SourceNodeId and ErrorType).
        /// </summary>
        [NotMapped]
        public List<NodeMappingHistoryDetail> NodeMappingHistoryDetails
        {
            // A new one-item list is built on each read, so adding to or editing the returned list
            // leaves the entity unchanged.
            get => new List<NodeMappingHistoryDetail> { new NodeMappingHistoryDetail { NodeId = SourceNodeId, MappingErrorType = ErrorType } };
            set
            {
                // Only the first detail is kept; a null or empty list resets SourceNodeId to 0 and
                // ErrorType to its zero value.
                var detail = value?.FirstOrDefault();
                SourceNodeId = detail?.NodeId ?? 0;
                ErrorType = detail?.MappingErrorType ?? 0;
            }
        }
    }
}

using Domino.CommonResource.Enums;

namespace Domino.DomainClasses
{
    /// <summary>
    /// One source node of a node mapping history row and the outcome of its mapping.
    /// </summary>
    public class NodeMappingHistoryDetail
    {
        /// <summary>
        /// NodeMappingHistory stores 0 here when it is given no detail.
        /// </summary>
        public int NodeId { get; set; }
        public NodeMappingErrorType MappingErrorType { get; set; }
    }
}

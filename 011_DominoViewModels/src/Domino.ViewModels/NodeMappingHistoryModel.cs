/*
 * One mapping history row for Excel export, pairing a source node with its destination and
 * deriving display text from the mapping outcome.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.Utility.Extensions;

namespace Domino.ViewModels {
    public class NodeMappingHistoryModel: IExcelDataModel {
        public int SourceNodeId { get; set; }

        public int DestinationNodeId { get; set; }

        public string SourceCode { get; set; }

        public string SourceName { get; set; }

        public string DestinationCode { get; set; }

        public string DestinationName { get; set; }

        /// <summary>
        /// Empty when ErrorType is null, a success label for None and a failure label for any other
        /// error type.
        /// </summary>
        public string MappingState => ErrorType != null? (ErrorType == NodeMappingErrorType.None? "موفق": "ناموفق"): string.Empty;
        /// <summary>
        /// Empty when no approach is set, otherwise the approach's FaName resource text.
        /// </summary>
        public string Approach => !MappingApproach.HasValue ? string.Empty:MappingApproach.GetResourceField().FaName;

        public MappingApproach? MappingApproach { get; set; }

        public NodeMappingErrorType? ErrorType { get; set; }

        /// <summary>
        /// Text appears only for a real error; null and None both give an empty string.
        /// </summary>
        public string Description => ErrorType == null?string.Empty: (ErrorType == NodeMappingErrorType.None? string.Empty: ErrorType.GetDescription());

        public bool DecimalWithSeparator { get; set; }
    }
}

/*
 * Mapping result that adds destination and source node trees and balance rows to ReturnModel's own
 * payload; all three lists start empty, so they serialize as empty arrays rather than null.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingResponseModel : ReturnModel<List<MappingTreeViewModel>>
    {
        public MappingResponseModel()
        {
            DestNodes = new List<MappingTreeViewModel>();
            SourceNodes = new List<MappingTreeViewModel>();
            BalanceDataList = new List<BalanceDataTemp>();
        }

        public List<BalanceDataTemp> BalanceDataList { get; set; }

        public List<MappingTreeViewModel> DestNodes { get; set; }

        public List<MappingTreeViewModel> SourceNodes { get; set; }
    }
}

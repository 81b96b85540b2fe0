/*
 * Summary of a period copy: copy type, user, company type, consolidation count, one period
 * connection and the folder connections.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodCopyInfo
    {
        public PeriodCopyType CopyType { get; set; }
        public string UserId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int ConsolidationCount { get; set; }
        public CopyRecordsConnection<int> Periods { get; set; }
        public List<CopyRecordsConnection<int>> Folders { get; set; }
    }
}

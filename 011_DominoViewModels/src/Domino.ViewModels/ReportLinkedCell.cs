/*
 * Links between report cells, each pairing a source template, address, period, type and data with
 * a destination template and address. Children nests further links into a tree. ReportTreeNode is
 * a small node of id, value and account type.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ReportLinkedCell
    {
        public int Step { get; set; }
        public int DestinationReportTemplate { get; set; }
        public string DestinationAddress { get; set; }
        public string SourceTag { get; set; }
        public FinancialPeriods SourcePeriod { get; set; }
        public int SourceReportTemplate { get; set; }
        public string SourceAddress { get; set; }
        public List<TableTemplateCell> SourceData { get; set; }
        public CellValueType SourceType { get; set; }
        /// <summary>
        /// Not initialized, so a leaf may hold null rather than an empty list.
        /// </summary>
        public List<ReportLinkedCell> Children { get; set; }
    }

    public class ReportTreeNode
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public AccountType AccountType { get; set; }
    }
}

/*
 * Excel row for a rule's short history, with amounts already held as strings, plus the node it
 * maps to; DecimalWithSeparator satisfies IExcelDataModel.
 */
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public class RuleShortHistory : Contracts.IExcelDataModel
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Creditor { get; set; }
        public string Debtor { get; set; }
        public string MappingState { get; set; }
        public string Description { get; set; }
        public int NodeId { get; set; }
        public string NodeCode { get; set; }
        public string NodeName { get; set; }
        public bool DecimalWithSeparator { get; set; }
    }
}

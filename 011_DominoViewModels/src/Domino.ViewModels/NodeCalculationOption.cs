/*
 * Options for a node calculation. They name the period and tree, the node ids and cell addresses,
 * the value source and account type, an optional consolidated company with its period and type,
 * and the amount type and decimal count for display.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class NodeCalculationOption
    {
        /// <summary>
        /// The three lists start empty, so callers can add node ids, cell addresses and valued
        /// nodes without null checks.
        /// </summary>
        public NodeCalculationOption()
        {
            Nodes = new List<int>();
            CellAddresses = new List<string>();
            NodesWithValue = new List<NodeViewModel>();
        }
        public List<string> CellAddresses { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public List<int> Nodes { get; set; }
        public ValueSource ValueSource { get; set; }
        public AccountType ValueAccountType { get; set; }
        public TreeType TreeType { get; set; }
        public bool HasAccountType { get; set; }
        public List<NodeViewModel> NodesWithValue { get; set; }
        /// <summary>
        /// Both consolidated ids are nullable, so an unset value stays null instead of 0.
        /// </summary>
        public int? ConsolidatedCompany { get; set; }
        public int? ConsolidatedCompanyPeriod { get; set; }
        public CompanyType ConsolidatedCompanyType { get; set; }
        public AmountType DisplayCaseType { get; set; }
        public int DecimalCount { get; set; }
    }
}

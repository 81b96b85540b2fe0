/*
 * Gathers the inputs of a node query: a query type, one node id or lists of node ids and codes, a
 * period, consolidation companies, and flags for values and display.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class NodeRequest
{
    #region Constructors

    /// <summary>
    /// All three lists start empty, so callers can add to them without null checks unless a setter
    /// later assigns null.
    /// </summary>
    public NodeRequest()
    {
        NodeIdList = new List<int>();
        NodeCodeList = new List<string>();
        ConsolidationCompanies = new List<int>();
    }

    #endregion

    #region Properties

    public QueryType QueryType { get; set; }
    public int NodeId { get; set; }
    public int PeriodId { get; set; }
    public List<int> NodeIdList { get; set; }
    public List<string> NodeCodeList { get; set; }
    public List<int> ConsolidationCompanies { get; set; }
    public bool WithValue { get; set; }
    public bool ToDisplay { get; set; }
    public int UsingPeriod { get; set; }
    public string SearchKey { get; set; }

    #endregion
}

using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

/// <summary>
/// View model For Add Node Formula
/// </summary>
public class NodeFormulaEditModel
{
    #region Properties

    public int Id { get; set; }
    /// <summary>
    /// Node Formula
    /// </summary>
    public string Formula { get; set; }
    /// <summary>
    /// Node Cash Flow Calculation
    /// </summary>
    public Domino.CommonResource.Enums.CashFlowCalculation CashFlowCalculation { get; set; }
    public int PeriodId { get; set; }
    public CompanyType CompanyType { get; set; }
    public int CurrentCompanyId { get; set; }
    /// <summary>
    /// Tells creating from editing; Id is a plain int, so it reads 0 when the request omits it.
    /// </summary>
    public bool IsCreate { get; set; }

    #endregion
}

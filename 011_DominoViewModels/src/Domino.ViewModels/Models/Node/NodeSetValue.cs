/*
 * Carries a text value to set on one node of a tree for a company and period, with its value type
 * and assignment type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class NodeSetValue
{
    #region Properties

    public int Id { get; set; }
    public string Value { get; set; }
    public int PeriodId { get; set; }
    public int CompanyId { get; set; }
    public int TreeId { get; set; }
    public ValueType ValueType { get; set; }
    public AssignmentType AssignmentType { get; set; }

    #endregion
}

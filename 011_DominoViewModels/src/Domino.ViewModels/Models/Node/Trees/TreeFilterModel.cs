using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

/// <summary>
/// Used for Filtering trees/
/// </summary>
public class TreeFilterModel : GroupingFilterModel
{
    /// <summary>
    /// These filters are nullable, so an unset filter is distinct from the enum's zero value.
    /// </summary>
    public ValueType? ValueType { get; set; }
    public AccountType? AccountType { get; set; }
    public AssignmentType? AssignmentType { get; set; }
    public bool ShowRejected { get; set; }
    public int PeriodId { get; set; }
    public int CompanyId { get; set; }
    public string UserId { get; set; }
    public CompanyType CompanyType { get; set; }
    /// <summary>
    /// Is the root tenant. Most of jobs (like create or update tree info from trees of children, it should be handled in different place)
    /// </summary>
    public bool IsRootCompany { get; set; }
}

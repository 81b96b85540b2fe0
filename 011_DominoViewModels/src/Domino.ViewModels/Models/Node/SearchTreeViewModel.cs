namespace Domino.ViewModels;

/// <summary>
/// View model to search in trees
/// </summary>
public class SearchTreeViewModel : SearchingModel
{
    #region Constructors

    /// <summary>
    /// Branches start selectable and SearchKey starts empty rather than null. BranchSelectable is
    /// nullable, so a caller may still set it to null.
    /// </summary>
    public SearchTreeViewModel()
    {
        BranchSelectable = true;
        SearchKey = string.Empty;
    }

    #endregion

    #region Properties

    public int Id { get; set; }
    public Domino.CommonResource.Enums.ControllerName ControllerName { get; set; }
    public int Depth { get; set; }
    public Domino.CommonResource.Enums.MappingSide MappingSide { get; set; }
    public bool ShowMapped { get; set; }
    public int SheetId { get; set; }
    /// <summary>
    /// Period, PeriodId and UsingPeriod are independent fields; setting one never fills the others.
    /// </summary>
    public int Period { get; set; }
    public bool? BranchSelectable { get; set; }
    /// <summary>
    /// Search in trees with the period that tree is built up with that
    /// When creating indicator's page, group period and indicator period can be different 
    /// </summary>
    public int PeriodId { get; set; }
    public int CompanyId { get; set; }
    public Domino.CommonResource.Enums.CompanyType CompanyType { get; set; }
    public bool SearchOnlyCode { get; set; }
    public bool SearchOnlyName { get; set; }
    public bool WithAncestors { get; set; }
    public bool WithDescendents { get; set; }
    public bool PatternSearch { get; set; }
    public bool FillChildren { get; set; }
    public bool GeneratePath { get; set; }
    public bool PathIncludeRoot { get; set; }
    public bool WithValue { get; set; }
    public int UsingPeriod { get; set; }
    public bool ToDisplay { get; set; }

    /// <summary>
    /// Indicators at group page should be walked under full consolidation mode when active company id
    /// has children and group type is (Budget or Five Years Plan)
    /// </summary>
    public bool WithFullConsolidation { get; set; }

    public bool ShouldCheckNodeMappings { get; set; }

    #endregion
}

using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

/// <summary>
/// ViewModel For Getting Summation Page Data
/// </summary>
public class NodeSummaryGetModel : IdCollectionContainerModel<int>
{
    /// <summary>
    /// Adds tree and company scope to the inherited id collection.
    /// </summary>
    public int TreeId { get; set; }
    public int CompanyId { get; set; }
    public CompanyType CompanyType { get; set; }
}

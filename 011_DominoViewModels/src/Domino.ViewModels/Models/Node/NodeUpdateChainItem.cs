/*
 * Describes one link in a chain of node updates, with the changed node, an optional auto item and
 * target company, and the dependency kind read from its description.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class NodeUpdateChainItem
{
    public int Id { get; set; }
    public string Code { get; set; }
    public string Description { get; set; }
    public int ChangedNode { get; set; }
    public int? AutoItemId { get; set; }
    public int? TargetCompany { get; set; }
    public int? MainChangedNode { get; set; }
    /// <summary>
    /// This is computed from Description on each read and has no setter, so change Description to
    /// change it.
    /// </summary>
    public NodeDependencyType NodeDependencyType => FindDependency();

    public int TreeId { get; set; }

    private NodeDependencyType FindDependency()
    {
        // Matches are exact and case-sensitive: "Parent" or a null Description falls to Default.
        switch (Description)
        {
            case "parent":
                return NodeDependencyType.Parent;
            case "formulanode":
                return NodeDependencyType.Formula;
            case "autoadjustment":
                return NodeDependencyType.AutoAdjustment;
            default:
                return NodeDependencyType.Default;
        }
    }
}

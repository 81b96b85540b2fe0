using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class TreeTinyViewModel
{
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public int? RootId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public TreeType TreeType { get; set; }
    public AccountType AccountType { get; set; }
    public ValueType ValueType { get; set; }
    public AssignmentType AssignmentType { get; set; }
    public string AssignmentTypeTitle { get; set; }
    public CurrencyType CurrencyType { get; set; }
    public TreeTinyViewModel Parent { get; set; }
    public bool ReadOnly { get; set; }
    public int CreatedByCategoryId { get; set; }

    /// <summary>
    /// We are creating tree node identifiers with path. We need to make relation chain path
    /// Ex. [1] Liability => [2] Current => [3] a => [4] b => [5] c /// if [5]c is parent,
    /// [3]a is master and we want to know the path in the middle /// soits normal to path be =>
    /// [4] => b
    /// </summary>
    /// <param name="masterId">
    /// If this is master, all path will be in the final result. If it's not, the result will be a
    /// subset of the final result
    /// </param>
    /// <param name="masterPath">final result value if master id is found</param>
    /// <returns></returns>
    public string GenerateNodePath(int masterId, string masterPath)
    {
        // The master itself returns its own path unchanged.
        if (Id == masterId)
        {
            return masterPath;
        }
        var nodeChild = this;
        var pathOrder = new List<string> { nodeChild.Name };
        // Climbs only while a Parent is loaded and that parent is not the master. With no loaded
        // Parent, or a master that is not an ancestor, the walk stops at the last loaded node.
        while (nodeChild.ParentId.HasValue && nodeChild.Parent != null && nodeChild.ParentId != masterId)
        {
            pathOrder.Add(nodeChild.Parent.Name);
            nodeChild = nodeChild.Parent;
        }
        if (!pathOrder.Contains(nodeChild.Name))
        {
            pathOrder.Add(nodeChild.Name);
        }
        // Names were gathered leaf first, so reversing gives root-to-leaf order.
        pathOrder.Reverse();
        // Example from the summary: on [5] c with master 3 and masterPath "Liability => Current =>
        // a", the list is [b, c], giving "Liability => Current => a => b => c". With an empty
        // masterPath the result is "b => c".
        if (!string.IsNullOrEmpty(masterPath))
        {
            return masterPath + " => " + string.Join(" => ", pathOrder);
        }
        return string.Join(" => ", pathOrder);
    }
}

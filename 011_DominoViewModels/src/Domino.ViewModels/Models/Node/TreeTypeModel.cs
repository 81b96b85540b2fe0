/*
 * Derives a display title and a numeric id for a tree from its tree type and assignment type.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

/// <summary>
/// view model for indicator's allowed types
/// </summary>
public class TreeTypeModel
{
    public TreeType TreeType { get; set; }
    public AssignmentType AssignmentType { get; set; }
    public string Type => GetTreeType();
    public int IdType => GetTreeTypeId();

    /// <summary>
    /// A main tree wins whatever its assignment type; otherwise a formula assignment gives the
    /// formula title and anything else gives the sub tree title. GetTreeTypeId checks in the same
    /// order, so the title and the id always match.
    /// </summary>
    private string GetTreeType()
    {
        if (TreeType == TreeType.MainTree)
        {
            return Titles.MainTree;
        }
        if (AssignmentType == AssignmentType.Formula)
        {
            return Titles.FormulaTree;
        }
        return Titles.SubTree;
    }

    private int GetTreeTypeId()
    {
        if (TreeType == TreeType.MainTree)
        {
            return Titles.MainTreeId;
        }
        if (AssignmentType == AssignmentType.Formula)
        {
            return Titles.FormulaTreeId;
        }
        return Titles.SubTreeId;
    }
}

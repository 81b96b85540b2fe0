using System.Collections.Generic;

namespace Domino.ViewModels;

/// <summary>
/// class for loading trees for formating in indicator settings page
/// </summary>
public class FormulaTreesList
{
    #region Constructors

    /// <summary>
    /// Lists start empty, so Newtonsoft writes empty arrays rather than null for kinds that have no
    /// trees.
    /// </summary>
    public FormulaTreesList()
    {
        MainTrees = new List<TreeTinyViewModel>();
        SubsidiaryTrees = new List<TreeTinyViewModel>();
        FormulatedTrees = new List<TreeTinyViewModel>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// list of main trees of the user
    /// </summary>
    public List<TreeTinyViewModel> MainTrees { get; set; }
    /// <summary>
    /// list of subsidiary trees of the user
    /// </summary>
    public List<TreeTinyViewModel> SubsidiaryTrees { get; set; }
    /// <summary>
    /// list of formula trees of the user
    /// </summary>
    public List<TreeTinyViewModel> FormulatedTrees { get; set; }

    #endregion
}

using System.Collections.Generic;

namespace Domino.ViewModels;

/// <summary>
/// To show nodes and node children each depth per each child
/// </summary>
public class NodeShowModel : NodeShowBaseModel
{
    #region Properties

    public string Path { get; set; }
    public bool Added { get; set; }
    /// <summary>
    /// Not initialised here, so it stays null until assigned.
    /// </summary>
    public List<NodeShowModel> Children { get; set; }

    #endregion
}

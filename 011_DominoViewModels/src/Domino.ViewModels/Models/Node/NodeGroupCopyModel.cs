using System.Collections.Generic;

namespace Domino.ViewModels;

/// <summary>
/// View model For Copying Node Group
/// </summary>
public class NodeGroupCopyModel : Domino.CommonResource.Contracts.ICreatedByInfo
{
    #region Properties

    /// <summary>
    /// The node Id of the root node to copy
    /// </summary>
    public int TreeId { get; set; }
    /// <summary>
    /// Tree identifiers copy list
    /// </summary>
    public List<BranchModel> IdList { get; set; }
    /// <summary>
    /// The destination node identifier for place of new node (Parent)
    /// </summary>
    public int NewParentId { get; set; }
    /// <summary>
    /// These two satisfy ICreatedByInfo; PeriodId below is a plain int and reads 0 when the request
    /// omits it.
    /// </summary>
    public string CreatedByUserId { get; set; }
    public int CreatedByCategoryId { get; set; }
    public int PeriodId { get; set; }

    #endregion
}

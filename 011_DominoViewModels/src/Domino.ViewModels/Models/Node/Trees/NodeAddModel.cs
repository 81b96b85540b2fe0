using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using FluentValidation.Attributes;

namespace Domino.ViewModels;

/// <summary>
/// Tree May not have Id. It will be building
/// </summary>
[ValidatorAttribute(typeof(Validators.NodeAddValidator))]
public class NodeAddModel : Domino.CommonResource.Contracts.ICreatedByInfo
{
    #region Properties

    /// <summary>
    /// Rules live in NodeAddValidator, which the FluentValidation attribute on the class attaches.
    /// </summary>
    public string Name { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// This value is FormatId
    /// </summary>
    public int Pattern { get; set; }
    /// <summary>
    /// Main/Sub/Formula
    /// </summary>
    public TreeType TreeType { get; set; }
    /// <summary>
    /// capital/income struct for main tree
    /// </summary>
    public AccountType AccountType { get; set; }
    /// <summary>
    /// financial unit for subsidiary trees
    /// </summary>
    public CurrencyType CurrencyType { get; set; }
    /// <summary>
    /// Required by ICreatedByInfo; CreatedByCategoryId reads 0 when unset.
    /// </summary>
    public string CreatedByUserId { get; set; }
    public int CreatedByCategoryId { get; set; }

    #endregion
}

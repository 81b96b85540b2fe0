/*
 * Pairs a company id with an access id for adding user access.
 */
namespace Domino.ViewModels;

public class UserAccessAddModel
{
    #region Properties

    public int CompanyId { get; set; }
    public int AccessId { get; set; }

    #endregion
}

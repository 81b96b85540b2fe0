/*
 * Names the calling controller and a company for a user list request.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels;

public class GetUserListInput: Domino.ViewModels.Contracts.IControllerNameHolder
{
    public ControllerName ControllerName { get; set; }
    public int CompanyId { get; set; }
}

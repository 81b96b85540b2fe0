/*
 * User details: ids, full name, company, state and a password-change flag, plus UserName from
 * IUserNameHolder.
 */
using Domino.CommonResource.Enums;

namespace Domino.CommonResource.Contracts
{
    public interface IUserInfo : IUserNameHolder
    {
        string UserId { get; set; }
        string FullName { get; set; }
        int CompanyId { get; set; }
        bool ForceToChangePassword { get; set; }
        StateType State { get; set; }
    }
}

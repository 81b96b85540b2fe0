/*
 * Defines what every SSO client provides: login and logout URLs built for a return URL, and a user
 * name or full profile looked up from a ticket.
 */
using Domino.ViewModels;
using System.Threading.Tasks;

namespace Domino.ConnectedService.Contract
{
    public interface ISSOClientService
    {
        string GetLoginUrl(string returnUrl);
        Task<SSOUserViewModel> GetUserInfoByTicket(object input);
        string GetUserNameByTicket(object ticket);
        string GetLogoutUrl(string returnUrl);

    }
}

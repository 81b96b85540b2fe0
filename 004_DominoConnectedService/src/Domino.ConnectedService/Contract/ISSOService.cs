/*
 * Lists the single sign-on operations the application calls; SSOService implements them by
 * forwarding to a client chosen from configuration.
 */
using Domino.ViewModels;
using System.Threading.Tasks;

namespace Domino.ConnectedService.Contract
{
    public interface ISSOService
    {
        string GetLoginUrl(string returnUrl);
        string GetUserNameByTicket(string ticket);
        void Login(string returnUrl);
        Task<SSOUserViewModel> GetUserInfo(object input);
        string Logout();
    }
}

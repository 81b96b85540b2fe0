/*
 * Forwards each SSO request to an ISSOClientService that is selected again on every call from
 * SystemConfigs.Client.
 */
using Domino.ConnectedService.Access;
using Domino.ViewModels;
using Domino.Utility.Helper;
using System.Threading.Tasks;

namespace Domino.ConnectedService.Contract
{
    public class SSOService : ISSOService
    {

        private ISSOClientService _service;
        public async Task<SSOUserViewModel> GetUserInfo(object input)
        {
            SetClientService();
            return await _service.GetUserInfoByTicket(input);
        }

        public string GetLoginUrl(string returnUrl)
        {
            SetClientService();
            var result=_service.GetLoginUrl(returnUrl);
            return result;
        }

        /// <summary>
        /// The returned URL is discarded, so this only runs the client's lookup.
        /// </summary>
        public void Login(string returnUrl)
        {
            SetClientService();
            _service.GetLoginUrl(returnUrl);
        }

        public string GetUserNameByTicket(string ticket)
        {
            SetClientService();
            // Although ticket is a string here, the call goes through ISSOClientService and so
            // reaches the client's object overload.
            return _service.GetUserNameByTicket(ticket);
        }

        /// <summary>
        /// Not part of ISSOService, so it is reachable only through the concrete type.
        /// </summary>
        public string Logout(string returnUrl)
        {
            SetClientService();
            return _service.GetLogoutUrl(returnUrl);
        }

        private void SetClientService()
        {
            // Matching is exact and case-sensitive. Any other value leaves _service unchanged, and
            // since it is still null on the first call, the forwarding call then throws
            // NullReferenceException.
            switch (SystemConfigs.Client)
            {
                case "Daldevel":
                    _service = new SSODaldevelUserService();
                    break;
                case "Test":
                    _service = new TestSSOService();
                    break;
            }
        }

        /// <summary>
        /// The parameterless interface member always throws NotSupportedException.
        /// </summary>
        public string Logout()
        {
            throw new System.NotSupportedException();
        }
    }
}

/*
 * Holds a username and password plus login and logout URLs.
 */
namespace Domino.ViewModels
{
    public class SSOAuthenticateModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string LoginUrl { get; set; }
        public string LogoutUrl { get; set; }
    }
}

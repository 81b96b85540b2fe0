/*
 * Service credentials sent together with the password to reset.
 */
namespace Domino.ViewModels
{
    public class ApiResetPasswordModel
    {
        public string ServiceUserName { get; set; }
        public string ServicePassword { get; set; }
        public string PasswordToReset { get; set; }
    }
}

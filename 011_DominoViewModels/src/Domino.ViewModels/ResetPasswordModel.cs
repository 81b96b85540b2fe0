/*
 * Carries a password reset: the target user, current and new passwords with a confirmation, the
 * acting user's id, and a name.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class ResetPasswordModel : INameHolder
    {
        public string UserId { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmNewPassword { get; set; }

        public string CurrentUserId { get; set; }

        public string Name { get; set; }
    }
}

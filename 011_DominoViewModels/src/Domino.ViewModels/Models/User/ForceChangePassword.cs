using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    /// <summary>
    /// This viewmodel is used when Force to change password is set
    /// </summary>
    public class ForceChangePassword : IUserNameHolder
    {

        public string UserName { get; set; }
        
        /// <summary>
        /// Both arrive as separate fields; this class does not compare them.
        /// </summary>
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
    }
}

/*
 * Carries login credentials with a captcha answer, an OTP flag and an id, and exposes the user
 * name through its contract.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels;

/// <summary>
/// User Login View Model
/// </summary>
public class LoginViewModel : IUserNameHolder
{
    #region Properties

    public string UserName { get; set; }
    public string Password { get; set; }
    public string Captcha { get; set; }
    public bool Otp { get; set; }
    public int Id { get; set; }

    #endregion
}

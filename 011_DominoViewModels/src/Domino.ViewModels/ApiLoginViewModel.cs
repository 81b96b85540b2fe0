/*
 * API login request with a user name and password, a GetCurrentToken flag, and optional company
 * and period ids.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class ApiLoginViewModel : IUserNameHolder
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool GetCurrentToken { get; set; }
        public int? CompanyId { get; set; }
        public int? PeriodId { get; set; }
    }
}

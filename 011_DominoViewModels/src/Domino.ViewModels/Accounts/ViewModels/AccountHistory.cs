/*
 * Log record that extends LogBase with the id of one account.
 */
namespace Domino.ViewModels
{
    public class AccountHistory : LogBase
    {
        public string AccountId { get; set; }
    }
}

/*
 * Activity log record that adds a company id, a period id and the query string to the LogBase
 * fields.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    /// <summary>
    /// سابقه فعالیت های کاربران
    /// </summary>
    public class UserActivity:LogBase
    {
        public int CompanyId { get; set; }                
        public int PeriodId { get; set; }       
        public string QueryString { get; set; }
    }
}

/*
 * Current request context: company and its type, period with its title and reference period, user
 * and account ids, network IP, authorization type and user name.
 */
namespace Domino.ViewModels
{
    using CommonResource.Contracts;
    using CommonResource.Enums;
    using Contracts;

    public class CurrentData : ICurrentData, IUserNameHolder
    {
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public int PeriodId { get; set; }
        public string PeriodTitle { get; set; }
        public int ReferencePeriod { get; set; }
        public string UserId { get; set; }
        public string AccountId { get; set; }
        public string NetworkIp { get; set; }
        public AuthorizationType AuthorizationType { get; set;}
        public string UserName { get; set; }

    }
}

/*
 * Groups the user, company and period contracts that travel together as token data.
 */
namespace Domino.CommonResource.Contracts
{
    public interface ITokenData
    {
        IUserInfo User { get; set; }
        ICompanyInfo Company { get; set; }
        IPeriodInfo Period { get; set; }
    }
}

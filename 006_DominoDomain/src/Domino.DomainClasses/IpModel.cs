/*
 * Stores an IP entry as typed. After InterpretRawIp runs, it also holds the address part, the
 * prefix length and the first and last host addresses.
 */
using Domino.CommonResource.Contracts;
using Domino.Utility.Helper;

namespace Domino.DomainClasses
{
    public class IpModel : INoSqlEntity
    {
        public int Id { get; set; }
        public string RawIp { get; set; }
        public string Ip { get; set; }
        public int CIDRNotation { get; set; }
        public string FirstHostIp { get; set; }
        public string LastHostIp { get; set; }
        public void InterpretRawIp()
        {
            // Blank input clears every derived field and sets the prefix to 0 without calling
            // IpHelper.
            if (string.IsNullOrWhiteSpace(RawIp))
            {
                Ip = string.Empty;
                CIDRNotation = 0;
                FirstHostIp = string.Empty;
                LastHostIp = string.Empty;
                return;
            }
            Ip = IpHelper.GetIpPart(RawIp);
            // Without a CIDR suffix the prefix is 0, and the range edges are then found using 0.
            CIDRNotation = IpHelper.HasCIDRNotation(RawIp) ? int.Parse(IpHelper.GetCidrNotation(RawIp)) : 0;
            var ipRange = IpHelper.FindIpRangeEdges(Ip, CIDRNotation);
            FirstHostIp = ipRange.Item1;
            LastHostIp = ipRange.Item2;
        }
    }
}

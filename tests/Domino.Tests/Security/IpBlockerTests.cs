/*
 * Checks that a blocked range given as CIDR or as a single address holds exactly the right client
 * addresses.
 */
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Xunit;

namespace Domino.Tests.Security
{
    public class IpBlockerTests
    {
        [Theory]
        [InlineData("10.1.2.0/24", "10.1.2.77", true)]
        [InlineData("10.1.2.0/24", "10.1.3.1", false)]
        [InlineData("172.16.0.0/16", "172.16.200.3", true)]
        [InlineData("172.16.0.0/16", "172.17.0.3", false)]
        [InlineData("192.168.5.9", "192.168.5.9", true)]
        [InlineData("192.168.5.9", "192.168.5.10", false)]
        public void BlockedRangesHoldTheirAddressesOnly(string rawIp, string clientIp, bool blocked)
        {
            var range = new IpModel { RawIp = rawIp };
            range.InterpretRawIp();

            Assert.Equal(blocked, IpHelper.IsIpInRange(clientIp, range.FirstHostIp, range.LastHostIp));
        }
    }
}

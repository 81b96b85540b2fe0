/*
 * Parses IPv4 text with an optional /prefix suffix and works on addresses as 32-bit numbers,
 * either to find a CIDR block's first and last address or to test whether an address lies between
 * two inclusive bounds. TryToNumber does the parsing, ToNumber throws where that parsing fails,
 * and ToAddress prints numbers back as dotted text.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// آدرس های IPv4 و بازه های CIDR (مانند 192.168.1.0/24)
    /// </summary>
    public static class IpHelper
    {
        private const char CidrSeparator = '/';

        public static bool HasCIDRNotation(string rawIp)
        {
            return !string.IsNullOrWhiteSpace(rawIp) && rawIp.Contains(CidrSeparator);
        }

        public static string GetIpPart(string rawIp)
        {
            return rawIp?.Split(CidrSeparator)[0].Trim();
        }

        public static string GetCidrNotation(string rawIp)
        {
            return HasCIDRNotation(rawIp) ? rawIp.Split(CidrSeparator)[1].Trim() : string.Empty;
        }

        /// <summary>
        /// اولین و آخرین آدرس بازه؛ بدون CIDR (صفر) بازه همان یک آدرس است
        /// </summary>
        public static Tuple<string, string> FindIpRangeEdges(string ip, int cidr)
        {
            var address = ToNumber(ip);
            // ToNumber has already thrown for a bad address. A prefix of 0 or one outside 1..32
            // means a single address, so both edges are that address.
            if (cidr <= 0 || cidr > 32)
                return new Tuple<string, string>(ToAddress(address), ToAddress(address));

            var mask = cidr == 32 ? uint.MaxValue : ~(uint.MaxValue >> cidr);
            var first = address & mask;
            var last = first | ~mask;

            return new Tuple<string, string>(ToAddress(first), ToAddress(last));
        }

        public static bool IsIpInRange(string ip, string firstIp, string lastIp)
        {
            // Unparsable input gives false rather than an exception.
            if (!TryToNumber(ip, out var address) || !TryToNumber(firstIp, out var first) || !TryToNumber(lastIp, out var last))
                return false;

            return address >= first && address <= last;
        }

        private static uint ToNumber(string ip)
        {
            if (!TryToNumber(ip, out var number))
                throw new FormatException($"'{ip}' is not an IPv4 address.");

            return number;
        }

        private static bool TryToNumber(string ip, out uint number)
        {
            number = 0;
            if (string.IsNullOrWhiteSpace(ip) || !IPAddress.TryParse(ip.Trim(), out var address))
                return false;

            if (address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return false;

            number = address.GetAddressBytes().Aggregate(0u, (value, part) => (value << 8) | part);
            return true;
        }

        private static string ToAddress(uint number)
        {
            return string.Join(".", new[] { number >> 24, (number >> 16) & 255, (number >> 8) & 255, number & 255 });
        }
    }
}

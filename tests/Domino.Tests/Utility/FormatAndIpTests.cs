/*
 * Checks number formatting, spelling numbers as words, Persian calendar conversions and period
 * lengths, IPv4 range helpers, and enum parsing with a fallback. Each test passes literal inputs
 * through one helper and compares the exact output string or value.
 */
using System;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Xunit;

namespace Domino.Tests.Utility
{
    public class FormatAndIpTests
    {
        /// <summary>
        /// A half rounds up rather than to even, so 1234.5 with no decimals gives 1,235. Thousands
        /// are grouped only when the separator flag is set, and trailing zeros are not padded.
        /// </summary>
        [Theory]
        [InlineData(1234567.891, 2, true, "1,234,567.89")]
        [InlineData(1234.5, 0, true, "1,235")]
        [InlineData(-1234.5, 2, false, "-1234.5")]
        public void DecimalToShowFormatRoundsAndGroups(decimal value, int decimals, bool separator, string expected)
        {
            Assert.Equal(expected, value.DecimalToShowFormat(decimals, separator));
        }

        [Fact]
        public void NumberStringsForSavingAndShowing()
        {
            // With showNull, zero becomes an empty string; without it, zero prints as 0.
            Assert.Equal(string.Empty, 0m.DecimalToShowFormat(showNull: true));
            Assert.Equal("0", 0m.DecimalToShowFormat());
            // RoundDecimalToString drops trailing zeros after rounding, so 2.499 gives 2.5, while
            // DecimalToString pads to the requested number of places.
            Assert.Equal("2.5", 2.499m.RoundDecimalToString(1));
            Assert.Equal("2.50", 2.5m.DecimalToString(2));
        }

        /// <summary>
        /// Serial reads each digit on its own, Ordinal gives the position word, and English
        /// compounds below one hundred take a hyphen.
        /// </summary>
        [Theory]
        [InlineData(21, Language.Persian, NumberSequenceType.Cardinal, "بیست و یک")]
        [InlineData(3, Language.Persian, NumberSequenceType.Ordinal, "سوم")]
        [InlineData(1234, Language.English, NumberSequenceType.Cardinal, "one thousand two hundred thirty-four")]
        [InlineData(22, Language.English, NumberSequenceType.Ordinal, "twenty-second")]
        [InlineData(1307, Language.English, NumberSequenceType.Serial, "one three zero seven")]
        public void NumberToTextSpellsNumbers(int number, Language language, NumberSequenceType type, string expected)
        {
            Assert.Equal(expected, number.NumberToText(language, type));
        }

        [Fact]
        public void PersianDatesConvertBothWays()
        {
            // A fixed Gregorian day whose Persian form starts a year, so the month and day parts
            // all read 01.
            var nowruz1403 = new DateTime(2024, 3, 20);

            Assert.Equal("1403/01/01", nowruz1403.ToPersianDate());
            // The flag swaps the slash separator for a dash.
            Assert.Equal("1403-01-01", nowruz1403.ToPersianDate(true));
            Assert.Equal("1403-01", nowruz1403.ToPersianYearAndMonthString());
            // Underscores separate the date parts and the time parts, and the dash joins the two
            // halves.
            Assert.Equal("1403_01_01-14_05_09", nowruz1403.AddHours(14).AddMinutes(5).AddSeconds(9).ToFullPersianDateTimeString("_", "_", "-", true));
            // ToGeorgianDate accepts the dash form and returns midnight of that day.
            Assert.Equal(nowruz1403, "1403-01-01".ToGeorgianDate());
        }

        /// <summary>
        /// Both ends are counted, so a whole leap year is 366 days and three 31-day months are 93;
        /// MonthBetween also counts both end months.
        /// </summary>
        [Theory]
        [InlineData("1403/01/01", "1403/12/30", true, 366, 12)]
        [InlineData("1402/01/01", "1402/12/29", false, 365, 12)]
        [InlineData("1402/01/01", "1402/03/31", false, 93, 3)]
        public void PeriodLengthCountsBothEnds(string start, string end, bool leap, int days, int months)
        {
            var startDate = start.ToGeorgianDate();
            var endDate = end.ToGeorgianDate();

            Assert.Equal(leap, startDate.IsLeapYear());
            Assert.Equal(days, startDate.DaysBetween(endDate));
            Assert.Equal(months, startDate.MonthBetween(endDate));
        }

        /// <summary>
        /// A /24 prefix spans the whole block from its .0 to its .255 address, and a /31 spans the
        /// aligned pair that holds the address. With no prefix, the cidr of 0 makes both edges the
        /// address itself.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.77/24", "192.168.1.0", "192.168.1.255")]
        [InlineData("10.1.2.3/31", "10.1.2.2", "10.1.2.3")]
        [InlineData("10.1.2.3", "10.1.2.3", "10.1.2.3")]
        public void RangeEdgesOfAnAddress(string rawIp, string first, string last)
        {
            // Without a slash suffix, 0 is passed as the prefix length.
            var cidr = IpHelper.HasCIDRNotation(rawIp) ? int.Parse(IpHelper.GetCidrNotation(rawIp)) : 0;

            var edges = IpHelper.FindIpRangeEdges(IpHelper.GetIpPart(rawIp), cidr);

            Assert.Equal(Tuple.Create(first, last), edges);
        }

        /// <summary>
        /// Text that is not an address is reported as out of range rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.5", true)]
        [InlineData("192.168.2.5", false)]
        [InlineData("not-an-ip", false)]
        public void IpInRange(string ip, bool expected)
        {
            Assert.Equal(expected, IpHelper.IsIpInRange(ip, "192.168.1.0", "192.168.1.255"));
        }

        /// <summary>
        /// Parsing ignores case. A value with no matching member gives NoName, or the fallback
        /// passed as the argument.
        /// </summary>
        [Theory]
        [InlineData("get", ActionMethod.Get)]
        [InlineData("Nothing", ActionMethod.NoName)]
        public void ParseEnumFallsBackToDefault(string value, ActionMethod expected)
        {
            Assert.Equal(expected, value.ParseEnum<ActionMethod>());
            Assert.Equal(PermissionType.None, "x_y".ParseEnum(PermissionType.None));
        }
    }
}

using System;
using System.Globalization;

namespace Domino.Utility.Extensions
{
    /// <summary>
    /// تبدیل های تاریخ شمسی و میلادی
    /// </summary>
    public static class DateExtensions
    {
        private static readonly PersianCalendar PersianCalendar = new PersianCalendar();

        /// <summary>
        /// تاریخ شمسی به صورت 1402/01/05 (با خط تیره: 1402-01-05)
        /// </summary>
        public static string ToPersianDate(this DateTime date, bool withDash = false)
        {
            var year = PersianCalendar.GetYear(date);
            var month = PersianCalendar.GetMonth(date);
            var day = PersianCalendar.GetDayOfMonth(date);

            return withDash
                ? $"{year:0000}-{month:00}-{day:00}"
                : $"{year:0000}/{month:00}/{day:00}";
        }

        /// <summary>
        /// تاریخ و ساعت شمسی، مثلا 1402/01/05 14:30
        /// </summary>
        public static string ToFullPersianDateTimeString(this DateTime date, string dateSeparator = "/", string timeSeparator = ":",
                                                         string dateTimeSeparator = " ", bool withSeconds = false)
        {
            var persianDate = date.ToPersianDate().Replace("/", dateSeparator);
            var time = withSeconds
                ? $"{date.Hour:00}{timeSeparator}{date.Minute:00}{timeSeparator}{date.Second:00}"
                : $"{date.Hour:00}{timeSeparator}{date.Minute:00}";

            return persianDate + dateTimeSeparator + time;
        }

        /// <summary>
        /// سال و ماه شمسی، مثلا 1402-01 (برای جدا کردن داده های هر ماه)
        /// </summary>
        public static string ToPersianYearAndMonthString(this DateTime date)
        {
            return $"{PersianCalendar.GetYear(date):0000}-{PersianCalendar.GetMonth(date):00}";
        }

        /// <summary>
        /// تبدیل تاریخ شمسی (1402/1/5 یا 1402-01-05) به میلادی
        /// </summary>
        public static DateTime ToGeorgianDate(this string persianDate)
        {
            var parts = persianDate.Trim().Split('/', '-');
            if (parts.Length != 3)
                throw new FormatException($"'{persianDate}' is not a Persian date.");

            return PersianCalendar.ToDateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), 0, 0, 0, 0);
        }

        /// <summary>
        /// کبیسه بودن سال شمسی تاریخ
        /// </summary>
        public static bool IsLeapYear(this DateTime date)
        {
            return PersianCalendar.IsLeapYear(PersianCalendar.GetYear(date));
        }

        /// <summary>
        /// تعداد روزهای بازه، با احتساب روز آغاز و روز پایان
        /// </summary>
        public static int DaysBetween(this DateTime from, DateTime to)
        {
            return (to.Date - from.Date).Days + 1;
        }

        /// <summary>
        /// تعداد ماه های شمسی بازه، با احتساب روز آغاز و روز پایان (از 1402/01/01 تا 1402/03/31 سه ماه است)
        /// </summary>
        public static int MonthBetween(this DateTime from, DateTime to)
        {
            var end = to.Date.AddDays(1);
            var months = (PersianCalendar.GetYear(end) - PersianCalendar.GetYear(from)) * 12
                         + PersianCalendar.GetMonth(end) - PersianCalendar.GetMonth(from);

            if (PersianCalendar.GetDayOfMonth(end) < PersianCalendar.GetDayOfMonth(from))
                months--;

            return months;
        }

        /// <summary>
        /// افزودن اختلاف ساعت محلی با UTC
        /// </summary>
        public static DateTime AddUtcOffset(this DateTime date)
        {
            return date.Add(TimeZoneInfo.Local.GetUtcOffset(date));
        }

        /// <summary>
        /// کم کردن اختلاف ساعت محلی با UTC
        /// </summary>
        public static DateTime RemoveUtcOffset(this DateTime date)
        {
            return date.Subtract(TimeZoneInfo.Local.GetUtcOffset(date));
        }
    }
}

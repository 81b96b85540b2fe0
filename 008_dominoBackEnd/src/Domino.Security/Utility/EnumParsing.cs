/*
 * Parses text to enum T ignoring case, returning defaultValue for null, empty or unmatched text.
 */
using System;

internal static class EnumParsing
{
    internal static T ParseEnumOrDefault<T>(string str, T defaultValue) where T : struct
    {
        if (String.IsNullOrEmpty(str)) return defaultValue;

        T parsedEnum;
        // Numeric text such as "7" also succeeds, even when no member has that value.
        if (!Enum.TryParse(str, true, out parsedEnum)) return defaultValue;

        return parsedEnum;
    }
}

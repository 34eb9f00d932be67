/*
 * Converts strings and objects to int, returning a given default (0 unless set) when parsing
 * fails; objects are parsed through their ToString text, and null gives the default.
 */
using System;

namespace AccessControl
{
    public static class IntegerExtensions
    {
        public static int ParseInt(this string value, int defaultIntValue = 0)
        {
            int result;
            if (int.TryParse(value, out result))
                return result;
            else
                return defaultIntValue;
        }

        public static int ParseInt(this Object o, int defaultIntValue = 0)
        {
            if (o == null)
                return defaultIntValue;
            return ParseInt(o.ToString(), defaultIntValue);
        }

        public static int? ParseNullableInt(this string value)
        {
            // Only null or empty text yields null; other text that does not parse yields 0, not
            // null.
            if (string.IsNullOrEmpty(value)) return null;

            return value.ParseInt();
        }
    }
}

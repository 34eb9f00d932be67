/*
 * String helpers: GetString gives a default for null and ToString otherwise, and LeftStr clamps
 * the length, so "abc".LeftStr(5) is "abc".
 */
using System;

namespace AccessControl
{
    public static class StringExtensions
    {
        public static string GetString(this object o, string defaultString = "")
        {
            if (o == null)
                return defaultString;
            return o.ToString();
        }

        public static String LeftStr(this String s, int length)
        {
            if (length > s.Length) length = s.Length;
            return s.Substring(0, length);
        }


    }
}

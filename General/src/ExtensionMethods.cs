/*
 * Small string helpers that compare using ordinal rules with case ignored, and that split on one
 * separator with empty pieces dropped.
 */
using System;
using System.Linq;

namespace ExtensionMethods
{
    public static class StringExtensions
    {
        public static bool IgnoreCaseEquals(this string s, string value)
        {
            return string.Equals(s, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when every value is contained, case ignored.
        /// </summary>
        public static bool IgnoreCaseContains(this string s, params string[] values)
        {
            // A null s gives false, and an empty values list gives true for any non-null s.
            return s != null && values.All(v => s.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static int IgnoreCaseIndexOf(this string s, string value)
        {
            return s.IndexOf(value, StringComparison.OrdinalIgnoreCase);
        }

        public static string[] SplitRemoveEmptyEntries(this string s, char separator)
        {
            return s.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static int WordCount(this string s)
        {
            // Only spaces separate words, and runs of them count once: "a  b\tc" gives 2.
            return s == null ? 0 : s.SplitRemoveEmptyEntries(' ').Length;
        }
    }
}

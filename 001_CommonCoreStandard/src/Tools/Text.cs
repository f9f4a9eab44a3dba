using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.CoreStandard.Tools
{
    /// <summary>
    /// String helpers; the extension methods may also be called as Text.X(value).
    /// </summary>
    public static class Text
    {
        private static readonly Regex _emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Case-insensitive equality; two nulls are equal, null and a string are not.
        /// </summary>
        public static bool CompareEx(this string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value as text: null gives an empty string, dates the sortable "s" format, numbers the invariant culture.
        /// </summary>
        public static string Convert(this object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime dateTime:
                    return dateTime.ToString("s", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static string RemoveSymbol(string text, char[] symbols)
        {
            return text == null ? null : new string(text.Where(c => !symbols.Contains(c)).ToArray());
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && _emailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// How many times what occurs in text, without overlaps.
        /// </summary>
        public static int Occurs(string what, string text)
        {
            if (string.IsNullOrEmpty(what) || string.IsNullOrEmpty(text))
            {
                return 0;
            }

            var count = 0;
            for (var index = text.IndexOf(what, StringComparison.Ordinal); index != -1; index = text.IndexOf(what, index + what.Length, StringComparison.Ordinal))
            {
                count++;
            }

            return count;
        }

        public static string[] Split(string text, char separator)
        {
            return text?.Split(separator) ?? new string[0];
        }
    }
}

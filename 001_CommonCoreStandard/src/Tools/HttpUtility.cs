/*
 * Turns a URL query into a dictionary of decoded names and values whose keys ignore case, so
 * "A=1&a=2" leaves one entry with the value "2".
 */
using System;
using System.Collections.Generic;

namespace Common.CoreStandard.Tools
{
    public static class HttpUtility
    {
        /// <summary>
        /// The decoded name/value pairs of a query ("?a=1&amp;b=2"); a repeated name keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // At most two parts, so "x=1=2" keeps the value "1=2", and a pair with no '=' gets
                // an empty value.
                var parts = pair.Split(new[] { '=' }, 2);
                result[decode(parts[0])] = parts.Length > 1 ? decode(parts[1]) : string.Empty;
            }

            return result;
        }

        private static string decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}

using System.Linq;

namespace Common.CoreStandard.Helpers
{
    public static class VersionHelper
    {
        /// <summary>
        /// "2019.08" as an orderable number: four dot-separated parts, each after the first below 1000
        /// (2019.08 is 2019008000000). Missing parts count as 0; non-digits are ignored.
        /// </summary>
        public static long StringToCompactedVersion(this string version)
        {
            long result = 0;
            var parts = (version ?? string.Empty).Split('.');
            for (var i = 0; i < 4; i++)
            {
                var digits = i < parts.Length ? new string(parts[i].Where(char.IsDigit).ToArray()) : string.Empty;
                result = result * 1000 + (digits.Length == 0 ? 0 : long.Parse(digits));
            }

            return result;
        }
    }
}

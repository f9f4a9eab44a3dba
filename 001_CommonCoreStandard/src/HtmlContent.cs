using System.Net;
using System.Text.RegularExpressions;

namespace Common.CoreStandard
{
    /// <summary>
    /// HTML text helpers.
    /// </summary>
    public static class HtmlContent
    {
        /// <summary>
        /// The text of the HTML: line-break tags become new lines, other tags are dropped and entities decoded.
        /// </summary>
        public static string Html2PlainTextQuick(string html)
        {
            var text = Regex.Replace(html ?? string.Empty, "<br\\s*/?>|</(p|div|li|h\\d|tr)>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
        }
    }
}

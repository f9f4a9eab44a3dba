using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Common.CoreStandard.Helpers
{
    /// <summary>
    /// Extension helpers; each may also be called as Extensions.X(value).
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The download address of a file stored on the server; null for no name.
        /// </summary>
        public static string GetFileUrl(this string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? null : WebServiceHelper.GetFileUrl(fileName);
        }

        /// <summary>
        /// The address of a content file (an icon or photo) on the server; null for no name.
        /// </summary>
        public static string GetContentFileUrl(this string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? null : WebServiceHelper.GetContentFileUrl(fileName);
        }

        /// <summary>
        /// The page of a server widget, opened with the given ticket or else the current session's.
        /// </summary>
        public static string GetWidgetUrl(string widgetId, string ticket = null)
        {
            return WebServiceHelper.GetServiceUrl("widget?id=" + Uri.EscapeDataString(widgetId ?? string.Empty) + "&ticket=" + Uri.EscapeDataString(ticket ?? Settings.Ticket ?? string.Empty));
        }

        /// <summary>
        /// HTML that shows the address in a frame filling the page.
        /// </summary>
        public static string WrapLinkByFrame(string url)
        {
            return "<html><body style=\"margin:0;padding:0\"><iframe src=\"" + url + "\" style=\"border:0;width:100%;height:100vh\"></iframe></body></html>";
        }

        /// <summary>
        /// Shows the loading dialog until the task ends, however it ends.
        /// </summary>
        public static async Task ExecuteWithLoading(this Task task, string text = null)
        {
            using (UserDialogs.Instance.Loading(text))
            {
                await task;
            }
        }

        public static async Task<T> ExecuteWithLoading<T>(this Task<T> task, string text = null)
        {
            using (UserDialogs.Instance.Loading(text))
            {
                return await task;
            }
        }

        /// <summary>
        /// "#AARRGGBB".
        /// </summary>
        public static string GetHexString(this Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
        }

        /// <summary>
        /// Base64 of the text's UTF-8 bytes.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// The number the text holds, or 0.
        /// </summary>
        public static int ToInt32(this string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        /// <summary>
        /// The date the text holds, or DateTime.MinValue.
        /// </summary>
        public static DateTime ToDateTime(this string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value) ? value : DateTime.MinValue;
        }
    }
}

using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Web view showing the file at Uri for printing through IWebViewPrintService.
	/// </summary>
	public class WebViewPrint : WebView
	{
		public string Uri
		{
			get => (Source as UrlWebViewSource)?.Url;
			set => Source = value;
		}
	}
}

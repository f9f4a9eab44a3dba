using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Web view that opens the page at Link.
	/// </summary>
	public class WebBrowser : WebView
	{
		public string Link
		{
			get => (Source as UrlWebViewSource)?.Url;
			set => Source = value;
		}
	}
}

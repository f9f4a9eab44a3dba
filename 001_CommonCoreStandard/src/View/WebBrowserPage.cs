using Xamarin.Forms;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Shows a web address or an HTML text; the shown source is the binding context, so a page showing the same one is
    /// recognised as already open.
    /// </summary>
    public class WebBrowserPage : ContentPage
    {
        readonly WebView _webView = new WebView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        public WebBrowserPage()
        {
            Content = _webView;
        }

        public WebBrowserPage(string uri) : this()
        {
            _webView.Source = uri;
            BindingContext = uri;
        }

        public string Html
        {
            get { return (_webView.Source as HtmlWebViewSource)?.Html; }
            set
            {
                _webView.Source = new HtmlWebViewSource { Html = value };
                BindingContext = value;
            }
        }
    }
}

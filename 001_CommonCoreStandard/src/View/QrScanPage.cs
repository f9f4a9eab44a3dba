/*
 * Scan pushes a modal scanner page and awaits a TaskCompletionSource. It completes with the first
 * decoded text, or with null once the page disappears without one. The camera scans only between
 * OnAppearing and OnDisappearing.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using AppResources = Common.CoreStandard.Properties.Resources;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Modal camera page that reads one QR code.
    /// </summary>
    public class QrScanPage : ContentPage
    {
        /// <summary>
        /// Completes once; later TrySetResult calls return false, which filters both repeated scan
        /// results and the null set on disappearing.
        /// </summary>
        readonly TaskCompletionSource<string> _result = new TaskCompletionSource<string>();
        readonly ZXingScannerView _scanner = new ZXingScannerView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// Private, so a page is only made through Scan.
        /// </summary>
        QrScanPage()
        {
            Title = AppResources.ScanQR;
            // The handler is moved to the main thread because it navigates.
            _scanner.OnScanResult += result => Device.BeginInvokeOnMainThread(async () =>
            {
                // Only the first result pops the page, even if the scanner reports the code
                // several times.
                if (_result.TrySetResult(result.Text))
                {
                    await Navigation.PopModalAsync();
                }
            });

            Content = new Grid { Children = { _scanner, new ZXingDefaultOverlay { TopText = AppResources.ScanQR } } };
        }

        /// <summary>
        /// The text of the scanned code; null when the page is left without one.
        /// </summary>
        public static async Task<string> Scan()
        {
            var page = new QrScanPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
            // Resumes when the page completes the task, not when the push finishes.
            return await page._result.Task;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _scanner.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            _scanner.IsScanning = false;
            // If the page closes without a code, this ends the pending Scan with null; after a
            // scan it does nothing.
            _result.TrySetResult(null);
            base.OnDisappearing();
        }
    }
}

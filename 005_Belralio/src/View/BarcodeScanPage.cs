/*
 * Shows a full-screen camera barcode scanner with an overlay, and reports a read barcode through
 * the Scanned event. Each scan result is handled on the main thread: analysis is stopped, the text
 * is shown in an alert, the top modal page is popped, and then Scanned is raised. Scanning runs
 * while the page is on screen, being switched on in OnAppearing and off in OnDisappearing.
 */
using ZXing.Net.Mobile.Forms;
using Belralio.Resources;
using Xamarin.Forms;

namespace Belralio.View
{
    public class BarcodeScanPage : ContentPage
    {
        private readonly ZXingScannerView _zxing;
        /// <summary>
        /// Set by the first result taken; results already queued to the main thread after that
        /// return early, so the alert and Scanned fire once per page instance.
        /// </summary>
        private bool _resultHandled;

        /// <summary>
        /// Raised with the text of the barcode read.
        /// </summary>
        public event System.Action<string> Scanned;

        public BarcodeScanPage()
        {
            _zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _zxing.OnScanResult += (result) =>
            {
                // Stop analysis until we navigate away so we don't keep reading barcodes
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_resultHandled)
                        return;
                    _resultHandled = true;
                    _zxing.IsAnalyzing = false;

                    // Scanned is raised only after the alert is dismissed and the modal page is
                    // popped, so handlers run once the scanner is off screen.
                    await DisplayAlert(BelralioResources.BarcodeFound, result.Text, BelralioResources.Done);
                    await Navigation.PopModalAsync();
                    Scanned?.Invoke(result.Text);
                });
            };

            // The flash button is offered only when the scanner reports that the camera has a
            // torch.
            var overlay = new ZXingDefaultOverlay
            {
                TopText = BelralioResources.PhoneToBarcode,
                BottomText = BelralioResources.ScanningWillBeDoneAutomatically,
                ShowFlashButton = _zxing.HasTorch
            };

            // Each click flips the torch state, so one button both turns it on and off.
            overlay.FlashButtonClicked += delegate
            {
                _zxing.IsTorchOn = !_zxing.IsTorchOn;
            };

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { _zxing, overlay }
            };

            Content = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            _zxing.IsScanning = false;
            base.OnDisappearing();
        }
    }
}

// Stand-in for ZXing.Net.Mobile.Forms: a camera-less scanner view that is handed its codes through Scan, and the default overlay.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }
        public bool HasTorch => false;

        // A code in front of the camera: reported while the view scans and analyses, as the camera's decoder would.
        public bool Scan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            if (!IsScanning || !IsAnalyzing)
                return false;
            OnScanResult?.Invoke(new Result(text, null, null, format));
            return true;
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        readonly Label _top = new Label { VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
        readonly Label _bottom = new Label { VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };
        readonly Button _flash = new Button { Text = "Flash", IsVisible = false, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.End };

        public ZXingDefaultOverlay()
        {
            _flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(_flash, e);
            Children.Add(_top);
            Children.Add(_bottom);
            Children.Add(_flash);
        }

        public event EventHandler FlashButtonClicked;

        public string TopText { get => _top.Text; set => _top.Text = value; }
        public string BottomText { get => _bottom.Text; set => _bottom.Text = value; }
        public bool ShowFlashButton { get => _flash.IsVisible; set => _flash.IsVisible = value; }
    }
}

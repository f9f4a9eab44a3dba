using System;
using Common.CoreStandard;
using Xamarin.Forms;

namespace WmsStandard.Helpers
{
    /// <summary>
    /// This the provider for fields with scanning, because on scanning
    /// the message is sending to each scanning page
    /// </summary>
    public static class ProviderToScanningPage
    {
        private static Guid _pageId;
        /// <summary>
        /// A single subscription relays each scan to the channel of the latest page id, because the
        /// handler reads _pageId whenever it runs.
        /// </summary>
        public static void SetPageId(Guid pageId)
        {
            // Passing Guid.Empty would cause a second subscription on the next call.
            if (_pageId == Guid.Empty)
            {
                //Subscribe once
                MessagingCenter.Subscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage", (scannedCode) => {
                    MessagingCenter.Send<string>(scannedCode, "BarcodeScanedOnPage" + _pageId);
                });
            }

            _pageId = pageId;
        }
    }
}

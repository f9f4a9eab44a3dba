/*
 * Extends TimelineViewModelBase with the list behaviour that document and position lists share. It
 * holds the search text, the loaded-count text and the layout values of the scan bar, and it
 * offers the scan, search, clear and scroll commands. Subclasses supply the server methods and
 * scan handling, and decide how reset, search, scroll and cellar messages are sent. Each append to
 * the top or bottom of Elements, and each Reload, queues a cellar re-read on the main thread.
 * Failed and ConfirmScan give subclasses one way to judge a server reply and to ask the server's
 * question before a scan goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Resources;
using Xamarin.Forms;

namespace WmsStandard.ViewModel
{
    /// <summary>
    /// What the document and position lists share: search, scan entry, scroll button, loaded count
    /// and the layout their pages bind to.
    /// </summary>
    public abstract class ListViewModelBase<TElement> : TimelineViewModelBase<TElement> where TElement : class, ITimeEntity
    {
        private string _searchText;
        private string _rowsLoaded;
        private bool _showLoadQuantity;
        /// <summary>
        /// Zero height hides the refresh row; SetRefreshingRowHeight makes it 40 while IsRefreshing
        /// is true.
        /// </summary>
        private GridLength _refreshingRowHeight = new GridLength(0);
        private Command _scanBarcodeCommand;
        private Command _searchButtonPressed;
        private Command _clearButtonPressed;
        private Command _scrollToCommand;

        public string SearchText
        {
            get => _searchText;
            set => SetPropertyChanged(ref _searchText, value);
        }

        /// <summary>
        /// Named extra filters; the subclasses pass them with every list request to the server.
        /// </summary>
        public Dictionary<string, FilterParams> AdditionalFilter { get; set; } = new Dictionary<string, FilterParams>();

        public List<CellarRule> CellarRuleList { get; set; }

        /// <summary>
        /// Start makes ScrollToCommand go to the first element; any other value makes it go to the
        /// last.
        /// </summary>
        public Settings.DirectionScroll ScrollTo { get; set; }

        public string RowsLoaded
        {
            get => _rowsLoaded;
            set => SetPropertyChanged(ref _rowsLoaded, value);
        }

        public bool ShowLoadQuantity
        {
            get => _showLoadQuantity;
            set => SetPropertyChanged(ref _showLoadQuantity, value);
        }

        public GridLength RefreshingRowHeight
        {
            get => _refreshingRowHeight;
            set => SetPropertyChanged(ref _refreshingRowHeight, value);
        }

        public abstract bool CanScanQr { get; }

        public abstract bool InputQr { get; }

        // The scan entry takes the row unless the camera button is shown alone.
        public GridLength QrEntryLength => CanScanQr && !InputQr ? new GridLength(0) : GridLength.Star;

        /// <summary>
        /// Camera button width: zero when scanning is off, sized to content beside the entry when
        /// input is allowed, and the whole row otherwise. For example, CanScanQr true and InputQr
        /// false gives the entry 0 and the button Star.
        /// </summary>
        public GridLength QrButtonLength => !CanScanQr ? new GridLength(0) : InputQr ? GridLength.Auto : GridLength.Star;

        public Thickness CustomPaddingScanBar => new Thickness(0);

        public Thickness CustomPaddingSearchBar => new Thickness(0);

        public Color BackgroundColorButton => ApplicationBase.Current.MainAppColor;

        public bool ScrollViewVisible => true;

        public bool SearchBarVisible => true;

        /// <summary>
        /// Server methods for the checked rows, name to code, in SortOrder; a repeated name is skipped.
        /// </summary>
        public Dictionary<string, string> MultipleChoiceMenuActions
        {
            get
            {
                var actions = new Dictionary<string, string>();
                // A null Methods list gives an empty dictionary. Because the sort is by SortOrder
                // first, a repeated name keeps the code of the method with the lowest SortOrder.
                foreach (var method in (Methods ?? new List<Method>()).Where(m => m.AvailableInMultiChoice).OrderBy(m => m.SortOrder))
                {
                    if (!actions.ContainsKey(method.Name))
                        actions.Add(method.Name, method.Code);
                }

                return actions;
            }
        }

        /// <summary>
        /// Nothing is scanned here. It sends "ScanBarcode" with a callback, and whoever handles the
        /// message passes the code back. The callback runs HandleScanResult on the main thread and
        /// ignores its bool result.
        /// </summary>
        public Command ScanBarcodeCommand => _scanBarcodeCommand ?? (_scanBarcodeCommand = new Command(() =>
            MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode",
                new Action<string>(code => Device.BeginInvokeOnMainThread(async () => await HandleScanResult(code))))));

        /// <summary>
        /// Unfocuses the search bar and switches the button first, then lets the subclass's Reset
        /// reload the list with the current SearchText.
        /// </summary>
        public Command SearchButtonPressed => _searchButtonPressed ?? (_searchButtonPressed = new Command(async () =>
        {
            SendSearchMessage(Tools.Messages.UnfocusSearchBar);
            SendSearchMessage(Tools.Messages.ChangeButton);
            await Reset();
        }));

        // The page empties the entry, and the emptied entry resets the list.
        public Command ClearButtonPressed => _clearButtonPressed ?? (_clearButtonPressed = new Command(() => SendSearchMessage(Tools.Messages.ClearSearchEntry)));

        public Command ScrollToCommand => _scrollToCommand ?? (_scrollToCommand = new Command(() =>
        {
            // With an empty list both ends are null, so no scroll message is sent.
            var element = ScrollTo == Settings.DirectionScroll.Start ? Elements.FirstOrDefault() : Elements.LastOrDefault();
            if (element != null)
                SendDirectionScroll(element);
        }));

        protected abstract List<Method> Methods { get; }

        /// <summary>
        /// True when the code was taken, so the page may clear its scan entry.
        /// </summary>
        public abstract Task<bool> HandleScanResult(string code);

        public void SetRefreshingRowHeight()
        {
            RefreshingRowHeight = new GridLength(IsRefreshing ? 40 : 0);
        }

        protected abstract Task Reset();

        protected abstract void SendSearchMessage(string message);

        protected abstract void SendDirectionScroll(TElement element);

        protected abstract void SendReReadCellar();

        /// <summary>
        /// The feed re-read is awaited first, so the queued cellar re-read comes after the reload.
        /// </summary>
        protected async Task Reload()
        {
            await ReReadFeed();
            ReReadCellar();
        }

        // Posted, so that it runs after the rows the base class adds on the main thread.
        protected void ReReadCellar()
        {
            Device.BeginInvokeOnMainThread(SendReReadCellar);
        }

        protected override void AppendElementsToTop(IEnumerable<TElement> elements)
        {
            base.AppendElementsToTop(elements);
            ReReadCellar();
        }

        protected override void AppendElementsToBottom(IEnumerable<TElement> elements)
        {
            base.AppendElementsToBottom(elements);
            ReReadCellar();
        }

        protected void SetRowsLoaded(bool show, string title, int total, int remain)
        {
            ShowLoadQuantity = show;
            // Shows loaded against total. For example, title "Loaded", total 50 and remain 20 give
            // "Loaded 30/50". A null or empty title leaves " 30/50", which Trim turns into
            // "30/50".
            RowsLoaded = $"{title} {total - remain}/{total}".Trim();
        }

        protected static bool Failed(RequestResult result)
        {
            // True when the handled result is null or carries an error; a caller then stops and
            // returns null or false.
            var handled = RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result });
            return handled.IsNull || handled.HasError;
        }

        /// <summary>
        /// As with methods, a failed check lets the scan through; a question from the server is asked first.
        /// </summary>
        protected static async Task<bool> ConfirmScan(RequestResult confirmation)
        {
            // Without a reply, on an unsuccessful reply, or with no message, the scan goes on at
            // once. With Success true and a message, the user's Yes or No decides.
            if (confirmation?.Success != true || string.IsNullOrEmpty(confirmation.SuccessMessage))
                return true;

            return await UserDialogs.Instance.ConfirmAsync(confirmation.SuccessMessage, null, WmsResources.Yes, WmsResources.No);
        }
    }
}

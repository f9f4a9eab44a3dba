/*
 * Keeps the full case list and a search-filtered copy of it for the case list screen. Cases start
 * from the locally saved set. A refresh, through the command or RefreshCases, either rereads that
 * set when offline or downloads cases, replaces every stored Realm case with them and reads the
 * saved set back. Each time Cases is replaced or grows, MakeFilteredCases rebuilds FilteredCases
 * on a background task and applies the result on the caller's synchronization context. Both
 * refresh paths share one cancellation source, so a new refresh cancels any run still going, and
 * that run's results are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Realms;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Tools;
using Model = SmartManager.Model;
using SmartManager.Helpers;
using SmartManager.Properties;
using SmartManager.Repository;
using SmartManager.Tools;

namespace SmartManager.ViewModel
{
    public class CasesViewModel : BaseViewModel
    {
        private Realm _realm;

        private CaseFilter _caseFilter;
        private CaseHelper _caseHelper;
        private DocumentFilter _docFilter;

        private ObservableCollectionFast<CaseViewModel> _cases;
        /// <summary>
        /// Holds the same CaseViewModel objects as Cases, not copies, so edits made through
        /// UpdateCase show in both lists.
        /// </summary>
        private ObservableCollectionFast<CaseViewModel> _filteredCases;
        
        private string _searchText;
        
        private Command _refreshCasesCommand;
        private CancellationTokenSource _refreshCasesCancelSource;
        private Refreshing _refreshCasesRefreshing;
        private Busy _refreshCasesBusy;

        /// <summary>
        /// Cancellation source of the latest filtering run; each new run schedules cancellation of
        /// the one before it.
        /// </summary>
        private CancellationTokenSource _lastCancelSource;

        /// <summary>
        /// Captured once when the view model is created; after that it changes only through the
        /// setter.
        /// </summary>
        private bool _isOffline = !ApplicationBase.IsNetworkReachable;

        public CasesViewModel()
        {
            this._realm = RealmHelper.GetInstance();

            this._caseFilter = CaseFilter.GetInstance();
            this._docFilter = DocumentFilter.GetInstance();
            this._caseHelper = new CaseHelper();

            this.Title = Resources.Cases;

            this.Cases = new ObservableCollectionFast<CaseViewModel>();
            this.FilteredCases = new ObservableCollectionFast<CaseViewModel>();

            this.resetCases(this.getViewModels(this._caseHelper.GetSavedCases()));
        }

        public ObservableCollectionFast<CaseViewModel> Cases
        {
            get { return this._cases; }
            set { this.SetPropertyChanged(ref this._cases, value); }
        }
        public ObservableCollectionFast<CaseViewModel> FilteredCases
        {
            get { return this._filteredCases; }
            set { this.SetPropertyChanged(ref this._filteredCases, value); }
        }


        public bool IsOffline
        {
            get { return this._isOffline; }
            set { this.SetPropertyChanged(ref this._isOffline, value); }
        }

        public string SearchText
        {
            get { return this._searchText; }
            set { this.SetPropertyChanged(ref this._searchText, value); }
        }

        public Command RefreshCasesCommand
        {
            get
            {
                return this._refreshCasesCommand ?? (this._refreshCasesCommand = new Command(async () =>
                {
                    // Cancels the previous refresh, whether it was started here or by
                    // RefreshCases, and ends its refreshing indicator.
                    this._refreshCasesCancelSource?.Cancel();
                    this._refreshCasesRefreshing?.Dispose();

                    this._refreshCasesCancelSource = new CancellationTokenSource();
                    this._refreshCasesRefreshing = new Refreshing(this);

                    var token = this._refreshCasesCancelSource.Token;

                    try
                    {
                        token.ThrowIfCancellationRequested();

                        var cases = await this.LoadCases(token);

                        token.ThrowIfCancellationRequested();
                        // The token check before this line drops results of a run that was
                        // superseded while LoadCases was awaited. The cleanup below runs only for
                        // a run that finished, because a cancelled run's fields already belong to
                        // the newer run.
                        this.resetCases(cases);
                        
                        this._refreshCasesCancelSource?.Dispose();
                        this._refreshCasesCancelSource = null;
                        this._refreshCasesRefreshing?.Dispose();
                        this._refreshCasesRefreshing = null;

                    }
                    catch (OperationCanceledException) { }
                }));
            }
        }
        /// <summary>
        /// Same flow as RefreshCasesCommand, but it shows Busy instead of Refreshing. It also ends
        /// any refreshing indicator left by a command run that it cancels.
        /// </summary>
        public async Task RefreshCases()
        {
            this._refreshCasesCancelSource?.Cancel();
            this._refreshCasesRefreshing?.Dispose();
            this._refreshCasesRefreshing = null;
            this._refreshCasesBusy?.Dispose();

            this._refreshCasesCancelSource = new CancellationTokenSource();
            this._refreshCasesBusy = new Busy(this);

            var token = this._refreshCasesCancelSource.Token;

            try
            {
                token.ThrowIfCancellationRequested();

                var cases = await this.LoadCases(token);

                token.ThrowIfCancellationRequested();
                this.resetCases(cases);
                
                this._refreshCasesCancelSource?.Dispose();
                this._refreshCasesCancelSource = null;
                this._refreshCasesBusy?.Dispose();
                this._refreshCasesBusy = null;

            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Offline, returns the saved cases with no network call. Online, a null download returns
        /// an empty list and leaves Realm as it was, so the displayed list empties. Otherwise every
        /// stored case is removed and the downloaded ones are added in one write transaction, and
        /// the result is read back through the case helper.
        /// </summary>
        protected async Task<IEnumerable<CaseViewModel>> LoadCases(CancellationToken ct)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                return this.getViewModels(this._caseHelper.GetSavedCases());
            }

            var cases = await CaseRepository.GetCases(ct);

            if (cases == null)
            {
                return new List<CaseViewModel>();
            }

            this._realm.Write(() =>
            {
                this._realm.RemoveAll<Model.Case>();
                foreach (var cse in cases)
                {
                    this._realm.Add(cse);
                }
            });

            return this.getViewModels(this._caseHelper.GetSavedCases());
        }

        private async void resetCases(IEnumerable<CaseViewModel> cases)
        {
            // Only null is ignored; an empty sequence clears Cases.
            if (cases == null) return;
            var list = new List<CaseViewModel>(cases);
            this.Cases.Reset(list);
            await this.MakeFilteredCases();
        }
        public async Task MakeFilteredCases()
        {
            // The previous run is cancelled after 200 ms rather than at once, so a run that
            // finishes within that time can still apply its result.
            this._lastCancelSource?.CancelAfter(200);
            this._lastCancelSource = new CancellationTokenSource();
            var ct = this._lastCancelSource.Token;

            try
            {
                // The filter reads SearchText and Cases on a thread-pool thread. The continuation
                // applies the result only if the filter neither faulted nor was cancelled. It runs
                // on the synchronization context current here, so callers need one.
                await Task.Factory.StartNew<ObservableCollectionFast<CaseViewModel>>
                (
                    () =>
                    {
                        return this.filterCases(this.SearchText, this.Cases);
                    },
                    ct
                ).ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled) return;
                    this.FilteredCases.Reset(t.Result);
                }, ct, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (TaskCanceledException) { }
        }
        /// <summary>
        /// Null search text counts as empty, and empty text keeps every case. Otherwise a case is
        /// kept when its Name, Purpose or Comm contains the text, ignoring case under the current
        /// culture. For example, "tax" keeps a case named "Annual TAX review" even when its other
        /// two fields are null.
        /// </summary>
        private ObservableCollectionFast<CaseViewModel> filterCases(
            string searchText,
            ObservableCollectionFast<CaseViewModel> allCases)
        {
            if (searchText == null) searchText = "";
            
            var collection = new ObservableCollectionFast<CaseViewModel>();

            if (!string.IsNullOrEmpty(searchText))
            {
                foreach (var item in allCases)
                {
                    if 
                    ( 
                        (item.Name != null && item.Name.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1) ||
                        (item.Purpose != null && item.Purpose.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1) ||
                        (item.Comm != null && item.Comm.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
                    )
                    {
                        collection.Add(item);
                    }
                }
            }
            else
            {
                collection.AddRangeTop(allCases);
            }

            return new ObservableCollectionFast<CaseViewModel>(collection);
        }

        /// <summary>
        /// A null sequence yields an empty list; each case gets a new view model.
        /// </summary>
        private IEnumerable<CaseViewModel> getViewModels(IEnumerable<Model.Case> cases)
        {
            var fileVms = new List<CaseViewModel>();
            foreach (var fl in cases ?? new List<Model.Case>())
            {
                fileVms.Add(new CaseViewModel(fl));
            }
            return fileVms;
        }

        /// <summary>
        /// The list and filter are updated first, and then a Model.Case built by ToCase is added to
        /// Realm in its own write.
        /// </summary>
        public async void AddNewCase(CaseViewModel caseVM)
        {
            this.Cases.Add(caseVM);
            await this.MakeFilteredCases();

            this._realm.Write(() =>
            {
                this._realm.Add(caseVM.ToCase());
            });
        }

        /// <summary>
        /// Copies the five editable fields onto the first case in Cases with the same Id, and the
        /// new dates rebuild its Term. Nothing is written to Realm, and the filter is not rerun. An
        /// unknown Id changes nothing.
        /// </summary>
        public void UpdateCase(CaseViewModel changedCaseViewModel)
        {
            if (changedCaseViewModel == null) return;

            var case_ = this.Cases.FirstOrDefault(c =>
            {
                return (c.Id == changedCaseViewModel.Id);
            });
            if (case_ != null)
            {
                case_.Name = changedCaseViewModel.Name;
                case_.Purpose = changedCaseViewModel.Purpose;
                case_.DateFrom = changedCaseViewModel.DateFrom;
                case_.DateTo = changedCaseViewModel.DateTo;
                case_.Comm = changedCaseViewModel.Comm;
            }
        }
    }
}

/*
 * Loads analytics records into bindable lists and keeps a search-filtered view of them in step.
 * The constructor first shows what is stored in the local Realm. A refresh, started either by the
 * command or by RefreshAnalytics, replaces that store with the server's list when the network is
 * reachable, then rebuilds Analytics. Every change to Analytics ends in MakeFilteredAnalytics,
 * which filters on a worker thread and writes FilteredAnalytics back on the calling
 * synchronization context. A refresh or filter pass that has been superseded is cancelled, so its
 * results are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using Realms;

using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;

using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Repository;
using SmartManager.Tools;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// Модель представления аналитик
    /// </summary>
    public class AnalyticsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Realm instance used for both the bulk replace in LoadAnalytics and the single insert in
        /// AddNewAnalytics.
        /// </summary>
        private Realm _realm;
        private AnalyticsFilter _filter;
        private AnalyticsHelper _analyticsHelper;

        private ObservableCollectionFast<AnalyticsViewModel> _analytics;
        private ObservableCollectionFast<AnalyticsViewModel> _filteredAnalytics;
        /// <summary>
        /// Captured once, when the view model is created, from the current network reachability.
        /// </summary>
        private bool _isOffline = !ApplicationBase.IsNetworkReachable;
        private string _searchText;

        #region Свойства

        /// <summary>
        /// Загруженные аналитики
        /// </summary>
        public ObservableCollectionFast<AnalyticsViewModel> Analytics
        {
            get => _analytics;
            set => SetPropertyChanged(ref _analytics, value);
        }

        /// <summary>
        /// Фильтрованные аналитики
        /// </summary>
        public ObservableCollectionFast<AnalyticsViewModel> FilteredAnalytics
        {
            get => _filteredAnalytics;
            set => SetPropertyChanged(ref _filteredAnalytics, value);
        }

        /// <summary>
        /// Флаг состояния work offline / online
        /// </summary>
        public bool IsOffline
        {
            get => _isOffline;
            set => SetPropertyChanged(ref _isOffline, value);
        }

        /// <summary>
        /// Текст строки поискаS
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set => SetPropertyChanged(ref _searchText, value);
        }
        #endregion

        /// <summary>
        /// Модель представления списка аналитик
        /// </summary>
        public AnalyticsPageViewModel()
        {
            _realm = RealmHelper.GetInstance();
            _filter = AnalyticsFilter.GetInstance();
            _analyticsHelper = new AnalyticsHelper();
            Title = Properties.Resources.Analytics;
            Analytics = new ObservableCollectionFast<AnalyticsViewModel>();
            FilteredAnalytics = new ObservableCollectionFast<AnalyticsViewModel>();
            // Fills the lists from locally saved data, so something is shown before any network
            // refresh.
            resetAnalytics(getViewModels(_analyticsHelper.GetSavedAnalytics()));

        }

        #region Refreh Analytics
        /// <summary>
        /// State shared by the command and RefreshAnalytics: each run cancels the source of the run
        /// before it and disposes its indicators before starting its own.
        /// </summary>
        private Command _refreshAnalyticsCommand;
        private CancellationTokenSource _refreshAnalyticsCancelSource;
        private Refreshing _refreshAnalyticsRefreshing;
        private Busy _refreshAnalyticsBusy;
        /// <summary>
        /// Команда обновления потвержденных аналитик
        /// </summary>
        public Command RefreshAnalyticsCommand =>
            _refreshAnalyticsCommand ?? (_refreshAnalyticsCommand = new Command(async () =>
            {
                // A running refresh is cancelled so that its results are thrown away after its
                // await, leaving only this run to update Analytics.
                _refreshAnalyticsCancelSource?.Cancel();
                _refreshAnalyticsRefreshing?.Dispose();
                _refreshAnalyticsBusy?.Dispose();
                _refreshAnalyticsBusy = null;

                _refreshAnalyticsCancelSource = new CancellationTokenSource();
                // The command marks progress with a Refreshing object, whereas RefreshAnalytics
                // uses a Busy object.
                _refreshAnalyticsRefreshing = new Refreshing(this);

                var token = _refreshAnalyticsCancelSource.Token;

                try
                {
                    token.ThrowIfCancellationRequested();

                    var analytics = await LoadAnalytics(token);
                    // If a newer refresh cancelled this token while loading, the exception skips
                    // resetAnalytics and the cleanup, because the newer run now owns the shared
                    // fields.
                    token.ThrowIfCancellationRequested();
                    resetAnalytics(analytics);

                    _refreshAnalyticsCancelSource?.Dispose();
                    _refreshAnalyticsCancelSource = null;

                    _refreshAnalyticsRefreshing?.Dispose();
                    _refreshAnalyticsRefreshing = null;
                }
                catch (OperationCanceledException) { }
            }));

        /// <summary>
        /// Source for the latest filter pass. MakeFilteredAnalytics replaces it on each call.
        /// </summary>
        private CancellationTokenSource _lastCancelSource;
        /// <summary>
        /// Обновить список потвержденных аналитик
        /// </summary>
        /// 
        /// <returns> <see cref="Task"/> </returns>
        public async Task RefreshAnalytics()
        {
            // Same sequence as the command body, but it shows a Busy indicator and can be awaited
            // by the caller.
            _refreshAnalyticsCancelSource?.Cancel();
            _refreshAnalyticsBusy?.Dispose();
            _refreshAnalyticsRefreshing?.Dispose();
            _refreshAnalyticsRefreshing = null;

            _refreshAnalyticsCancelSource = new CancellationTokenSource();
            _refreshAnalyticsBusy = new Busy(this);

            var token = _refreshAnalyticsCancelSource.Token;

            try
            {
                token.ThrowIfCancellationRequested();

                var analytics = await LoadAnalytics(token);
                token.ThrowIfCancellationRequested();
                resetAnalytics(analytics);

                _refreshAnalyticsCancelSource?.Dispose();
                _refreshAnalyticsCancelSource = null;

                _refreshAnalyticsBusy?.Dispose();
                _refreshAnalyticsBusy = null;
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Получить обработанные потвержденные аналитики c ф-ла или реалма
        /// </summary>
        /// <param name="ct"><see cref="CancellationToken"/></param>
        /// 
        /// <returns><see cref="IEnumerable{AnalyticsViewModel}"/></returns>
        protected async Task<IEnumerable<AnalyticsViewModel>> LoadAnalytics(CancellationToken ct)
        {
            // When offline, the server is not called and the Realm contents are returned as they
            // are.
            if (!ApplicationBase.IsNetworkReachable)
            {
                return getViewModels(_analyticsHelper.GetSavedAnalytics());
            }

            var analytics = await AnalyticsRepository.GetAnalytics(ct);

            // A null server result returns an empty list and leaves the stored analytics
            // untouched.
            if (analytics == null)
            {
                return new List<AnalyticsViewModel>();
            }
            // The old records are removed and the new ones added in one write transaction. For
            // example, if the server returns 3 records, Realm then holds exactly those 3, and they
            // are read back through the helper to build the view models.
            _realm.Write(() =>
            {
                _realm.RemoveAll<Analytics>();
                foreach (var center in analytics)
                {
                    _realm.Add(center);
                }
            });
            return getViewModels(_analyticsHelper.GetSavedAnalytics());
        }

        /// <summary>
        /// Установка Analytics из IEnumerable 
        /// </summary>
        /// <param name="analytics"><see cref="IEnumerable{AnalyticsViewModel}"/></param>
        private async void resetAnalytics(IEnumerable<AnalyticsViewModel> analytics)
        {
            if (analytics == null)
            {
                return;
            }

            // Materialises the sequence before Reset, so a lazy enumerable is enumerated only
            // once.
            var copyAnalytics = new List<AnalyticsViewModel>(analytics); 
            Analytics.Reset(copyAnalytics);
            await MakeFilteredAnalytics();

        }
        #endregion

        /// <summary>
        /// Фильтрация аналитик
        /// </summary>
        /// <returns><see cref="Task"/></returns>
        public async Task MakeFilteredAnalytics()
        {
            // The previous source is cancelled 200 ms later, so an earlier continuation that has
            // not yet run by then is skipped rather than overwriting a newer result.
            _lastCancelSource?.CancelAfter(200);
            _lastCancelSource = new CancellationTokenSource();
            var ct = _lastCancelSource.Token;
            try
            {
                // Filtering runs on a worker task. The continuation applies the result on the
                // synchronization context that is current at the call, so this must be called
                // where one exists, such as the UI thread.
                await Task.Factory.StartNew(() => filterAnalytics(SearchText, Analytics), ct)
                    .ContinueWith(t =>
                    {
                        // A failed filter leaves FilteredAnalytics unchanged.
                        if (t.IsFaulted || t.IsCanceled) { return; }
                        FilteredAnalytics.Reset(t.Result);
                    }, ct,
                    TaskContinuationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Фильтрация аналитик по параметру поиска
        /// </summary>
        /// <param name="searchText">Текст для поиска</param>
        /// <param name="allAnalytics">Коллекция аналитик</param>
        /// 
        /// <returns><see cref="ObservableCollectionFast{AnalyticsViewModel}"/></returns>
        private ObservableCollectionFast<AnalyticsViewModel> filterAnalytics(
            string searchText,
            ObservableCollectionFast<AnalyticsViewModel> allAnalytics)
        {
            // Null search text is treated as empty, which returns every item.
            if (searchText == null) { searchText = ""; }
            var newfilteredAnalytics = new ObservableCollectionFast<AnalyticsViewModel>();
            if (!string.IsNullOrEmpty(searchText))
            {
                foreach (var analytic in allAnalytics)
                {
                    // Case-insensitive substring match on Name using the current culture; items
                    // with a null Name never match. For example, "sal" matches both "Sales" and
                    // "Presale".
                    if (analytic.Name != null && analytic.Name
                            .IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        newfilteredAnalytics.Add(analytic);
                    }
                }
            }
            else
            {
                newfilteredAnalytics.AddRangeTop(allAnalytics);
            }
            // Returns a fresh collection holding the same item instances as Analytics.
            return new ObservableCollectionFast<AnalyticsViewModel>(newfilteredAnalytics);
        }

        /// <summary>
        /// Создает модели представления аналитик из коллекции аналитик
        /// </summary>
        /// <param name="analytics">Коллекция аналитик</param>
        /// <returns><see cref="IEnumerable{AnalyticsViewModel}"/></returns>
        private IEnumerable<AnalyticsViewModel> getViewModels(IEnumerable<Analytics> analytics)
        {
            var newAnalytics = new List<AnalyticsViewModel>();
            // A null source yields an empty list.
            foreach (var analytic in analytics ?? new List<Analytics>())
            {
                newAnalytics.Add(new AnalyticsViewModel(analytic));
            }
            return newAnalytics;
        }

        /// <summary>
        /// Updates the in-memory list and the filter first, then persists the new record to Realm.
        /// </summary>
        public async void AddNewAnalytics(AnalyticsViewModel analyticsVM)
        {
            Analytics.Add(analyticsVM);
            await MakeFilteredAnalytics();
            _realm.Write(() => _realm.Add(analyticsVM.ToAnalytics()));
        }

        public void UpdateAnalytics(AnalyticsViewModel changedAnalyticsViewModel)
        {
            if (changedAnalyticsViewModel == null) { return; }
            // Matches by Id and copies only Name. Realm is not written here, and the filter is not
            // re-run. FilteredAnalytics holds the same instances, so it shows the new name through
            // the property change.
            var analyticsViewModel = Analytics
                .FirstOrDefault(a => a.Id == changedAnalyticsViewModel.Id);
            if (analyticsViewModel != null)
            {
                analyticsViewModel.Name = changedAnalyticsViewModel.Name;
            }
        }
    }
}

/*
 * Shows one analytics item. The constructor reads its cached details from Realm by Id, and
 * RefreshAnalytic reloads them with the stored filter parameters. Each refresh cancels the
 * previous refresh and replaces its token source and Busy object, so only the newest call cleans
 * up these shared fields. LoadAnalyticDetails returns the cached copy when the network is
 * unreachable; otherwise it fetches the details and stores them in Realm.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using System.Collections.Generic;
using Common.CoreStandard;
using SmartManager.Repository;
using Xamarin.Forms;
using Common.CoreStandard.ViewModel;

namespace SmartManager.ViewModel
{
    public class AnalyticsDetailsPageViewModel : BaseViewModel
    {
        private Realm _realm;
        private Dictionary<string, object> _filterParameters;
        private string _id;
        private AnalyticsDetails _analytic;
        private CancellationTokenSource _refreshAnalyticCancelSource;
        private Busy _refreshAnalyticBusy;

        public AnalyticsDetailsPageViewModel()
        {
            _realm = RealmHelper.GetInstance();
        }

        public AnalyticsDetailsPageViewModel(AnalyticsViewModel analyticInfo) : this()
        {
            Id = analyticInfo.Id;
            FilterParameters = analyticInfo.FilterParameters;
            Title = analyticInfo.Name;
            Analytic = _realm.Find<AnalyticsDetails>(Id);
        }

        public Dictionary<string, object> FilterParameters
        {
            get => _filterParameters;
            set => SetPropertyChanged(ref _filterParameters, value);
        }

        public string Id
        {
            get => _id;
            set => SetPropertyChanged(ref _id, value);
        }

        public AnalyticsDetails Analytic
        {
            get => _analytic;
            set => SetPropertyChanged(ref _analytic, value);
        }

        public async Task RefreshAnalytic()
        {
            // A refresh still running is cancelled and its Busy disposed here, because its token
            // check will throw before it reaches its own cleanup.
            _refreshAnalyticCancelSource?.Cancel();
            _refreshAnalyticBusy?.Dispose();
            _refreshAnalyticCancelSource = new CancellationTokenSource();
            _refreshAnalyticBusy = new Busy(this);

            var token = _refreshAnalyticCancelSource.Token;

            try
            {
                token.ThrowIfCancellationRequested();
                Analytic = await LoadAnalyticDetails(token);
                // When a newer refresh started during the load, this throws, so the older call
                // cannot dispose the newer call's source and Busy.
                token.ThrowIfCancellationRequested();

                // Cleanup.
                _refreshAnalyticCancelSource?.Dispose();
                _refreshAnalyticCancelSource = null;
                _refreshAnalyticBusy?.Dispose();
                _refreshAnalyticBusy = null;
            }
            catch (OperationCanceledException)
            {
            }
        }
        protected async Task<AnalyticsDetails> LoadAnalyticDetails(CancellationToken ct)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                // Offline, returns the cached row, or null if there is none.
                return _realm.Find<AnalyticsDetails>(Id);
            }

            var details = await AnalyticsRepository.GetDetails(Id, FilterParameters, ct);
            // A null response returns null and leaves the cache unchanged; RefreshAnalytic then
            // sets Analytic to null.
            if (details == null)
                return null;

            _realm.Write(() =>
            {
                // With update set to true, an existing object with the same primary key is
                // replaced instead of failing as a duplicate.
                _realm.Add(details, true);
            });
            return details;
        }
    }
}

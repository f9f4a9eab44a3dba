/*
 * Backs a case picker with a single list. Cases are first read from Realm. A refresh through the
 * command or RefreshCases then replaces them with a download, or with the Realm copy when offline.
 * Both refresh paths share one cancellation source, so starting one cancels the other, and a
 * cancelled run drops its results. New cases go into both the list and Realm, and GetCaseById
 * reads a stored case by its key.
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
using Syncfusion.DataSource.Extensions;
using Model = SmartManager.Model;
using SmartManager.Helpers;
using SmartManager.Repository;

namespace SmartManager.ViewModel
{
    public class ChooseCaseViewModel : BaseViewModel
    {
        private Realm _realm;

        private ObservableCollectionFast<CaseViewModel> _cases;

        private CancellationTokenSource _refreshCasesCancelSource;
        private Refreshing _refreshCasesRefreshing;
        private Busy _refreshCasesBusy;

        private Command _refreshCasesCommand;

        private CancellationTokenSource _lastCancelSource;

        public ChooseCaseViewModel()
        {
            this._realm = RealmHelper.GetInstance();

            this.Cases = new ObservableCollectionFast<CaseViewModel>();
            this.ResetCases(this.getViewModels(
                this._realm.All<Model.Case>().ToObservableCollection()
            ));
        }

        public ObservableCollectionFast<CaseViewModel> Cases
        {
            get { return this._cases; }
            set { this.SetPropertyChanged(ref this._cases, value); }
        }

        public Command RefreshCasesCommand
        {
            get
            {
                return this._refreshCasesCommand ?? (this._refreshCasesCommand = new Command(async () =>
                {
                    // Cancels any refresh still running and ends its refreshing indicator before
                    // this run starts its own.
                    this._refreshCasesCancelSource?.Cancel();
                    this._refreshCasesRefreshing?.Dispose();

                    this._refreshCasesCancelSource = new CancellationTokenSource();
                    this._refreshCasesRefreshing = new Refreshing(this);

                    var token = this._refreshCasesCancelSource.Token;

                    try
                    {
                        token.ThrowIfCancellationRequested();

                        var cases = await this.LoadCases(token);

                        // Discards the loaded cases if a newer refresh cancelled this one while
                        // LoadCases was awaited.
                        token.ThrowIfCancellationRequested();
                        this.ResetCases(cases);
                        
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
        /// Same flow as RefreshCasesCommand, but it signals Busy instead of Refreshing while it
        /// runs.
        /// </summary>
        public async Task RefreshCases()
        {
            this._refreshCasesCancelSource?.Cancel();
            this._refreshCasesBusy?.Dispose();

            this._refreshCasesCancelSource = new CancellationTokenSource();
            this._refreshCasesBusy = new Busy(this);

            var token = this._refreshCasesCancelSource.Token;

            try
            {
                token.ThrowIfCancellationRequested();

                var cases = await this.LoadCases(token);

                token.ThrowIfCancellationRequested();
                this.ResetCases(cases);
                
                this._refreshCasesCancelSource?.Dispose();
                this._refreshCasesCancelSource = null;
                this._refreshCasesBusy?.Dispose();
                this._refreshCasesBusy = null;

            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Offline, wraps the Realm cases. Online, a null download yields an empty list and leaves
        /// Realm as it was. Otherwise all stored cases are replaced by the download in one write.
        /// The view models are built from the downloaded objects themselves rather than reread from
        /// Realm.
        /// </summary>
        protected async Task<IEnumerable<CaseViewModel>> LoadCases(CancellationToken ct)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                return this.getViewModels(
                    this._realm.All<Model.Case>().ToObservableCollection()
                );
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

            return this.getViewModels(cases);
        }

        /// <summary>
        /// Null is ignored; any other sequence, even an empty one, replaces Cases. Nothing is
        /// awaited, so the method completes synchronously.
        /// </summary>
        private async void ResetCases(IEnumerable<CaseViewModel> cases)
        {
            if (cases == null) return;
            var list = new List<CaseViewModel>(cases);
            this.Cases.Reset(list);
        }

        /// <summary>
        /// One new view model per case; a null sequence gives an empty list.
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
        /// Looks the case up by primary key in Realm and returns null when no stored case has that
        /// id.
        /// </summary>
        public Model.Case GetCaseById(int id)
        {
            var result = this._realm.Find<Model.Case>(id);
            return result;
        }
        /// <summary>
        /// Adds the view model to the list, then saves a Model.Case built by ToCase in its own
        /// Realm write.
        /// </summary>
        public void AddNewCase(CaseViewModel caseVM)
        {
            this.Cases.Add(caseVM);

            this._realm.Write(() =>
            {
                this._realm.Add(caseVM.ToCase());
            });
        }
    }
}

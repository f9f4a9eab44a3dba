/*
 * Backs a folder picker. Folders are first read from Realm; the refresh command then downloads
 * them, or rereads Realm when offline. Adding or deleting a folder updates the visible list, the
 * server and Realm together. These changes, and a refresh that changes the stored folders, are
 * announced with the "CaseFoldersChangedAction" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Realms;
using Xamarin.Forms;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Tools;
using Syncfusion.DataSource.Extensions;
using Model = SmartManager.Model;
using SmartManager.Repository;
using SmartManager.Helpers;

namespace SmartManager.ViewModel
{
    public class ChooseCaseFolderViewModel : BaseViewModel
    {
        private Realm _realm;

        private Model.CaseFolder _currentFolder;
        private ObservableCollectionFast<Model.CaseFolder> _folders;

        private CancellationTokenSource _refreshFoldersCancelSource;
        private Refreshing _refreshFoldersRefreshing;
        private Busy _refreshFoldersBusy;

        /// <summary>
        /// Despite its name, this command refreshes the folder list.
        /// </summary>
        private Command _refreshCasesCommand;


        public ChooseCaseFolderViewModel()
        {
            this._realm = RealmHelper.GetInstance();
            this.Folders = new ObservableCollectionFast<Model.CaseFolder>();

            this.ResetFolders(
                this._realm.All<Model.CaseFolder>().ToObservableCollection()
            );
        }

        public Model.CaseFolder CurrentFolder
        {
            get { return this._currentFolder; }
            set { this.SetPropertyChanged(ref this._currentFolder, value); }
        }
        public ObservableCollectionFast<Model.CaseFolder> Folders
        {
            get { return this._folders; }
            set { this.SetPropertyChanged(ref this._folders, value); }
        }

        public Command RefreshCasesCommand
        {
            get
            {
                return this._refreshCasesCommand ?? (this._refreshCasesCommand = new Command(async () =>
                {
                    // A new refresh cancels any running one and ends its refreshing indicator. The
                    // token check after LoadFolders drops the results of a cancelled run.
                    this._refreshFoldersCancelSource?.Cancel();
                    this._refreshFoldersRefreshing?.Dispose();

                    this._refreshFoldersCancelSource = new CancellationTokenSource();
                    this._refreshFoldersRefreshing = new Refreshing(this);

                    var token = this._refreshFoldersCancelSource.Token;

                    try
                    {
                        token.ThrowIfCancellationRequested();

                        var folders = await this.LoadFolders(token);

                        token.ThrowIfCancellationRequested();
                        this.ResetFolders(folders);

                        this._refreshFoldersCancelSource?.Dispose();
                        this._refreshFoldersCancelSource = null;
                        this._refreshFoldersRefreshing?.Dispose();
                        this._refreshFoldersRefreshing = null;

                    }
                    catch (OperationCanceledException) { }
                }));
            }
        }

        /// <summary>
        /// Offline, returns the Realm folders. Online, a null download gives an empty list and
        /// leaves Realm as it was. Otherwise FolderHelper.ResetRealmFolders stores the download,
        /// and the change message goes out only when it returns true. The downloaded list itself is
        /// returned.
        /// </summary>
        protected async Task<IEnumerable<Model.CaseFolder>> LoadFolders(CancellationToken ct)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                return this._realm.All<Model.CaseFolder>().ToObservableCollection();
            }

            var folders = await CaseRepository.GetFolders(ct);

            if (folders == null)
            {
                return new List<Model.CaseFolder>();
            }

            var result = new FolderHelper().ResetRealmFolders(folders);
            if (result)
            {
                // Sent with the application object as sender; AddNewFolder and DeleteCaseFolder
                // send the same message.
                MessagingCenter.Send(ApplicationBase.Current, "CaseFoldersChangedAction");
            }

            return folders;
        }

        /// <summary>
        /// Null clears the list; any other sequence, even an empty one, replaces its contents.
        /// </summary>
        private void ResetFolders(IEnumerable<Model.CaseFolder> folders)
        {
            if (folders == null)
            {
                this.Folders.Clear();
                return;
            }

            var list = new List<Model.CaseFolder>(folders);
            this.Folders.Reset(list);
        }

        /// <summary>
        /// The server creates the folder first, and a null result leaves everything local
        /// unchanged. Otherwise the folder goes to the top of the list, is added to Realm and is
        /// announced.
        /// </summary>
        public async Task AddNewFolder(string folderName)
        {
            var folder = await CaseRepository.AddFolder(folderName);

            if (folder == null) return;

            this.Folders.Insert(0, folder);

            this._realm.Write(() =>
            {
                this._realm.Add(folder);
            });

            MessagingCenter.Send(ApplicationBase.Current, "CaseFoldersChangedAction");
        }

        /// <summary>
        /// Reads caseFolder.Code, so a null argument throws after the list removal. The Realm copy
        /// is looked up by that Code and removed only if it exists. The message is sent even when
        /// Realm had no such folder.
        /// </summary>
        public void DeleteCaseFolder(Model.CaseFolder caseFolder)
        {
            this.Folders.Remove(caseFolder);
            CaseRepository.DeleteFolder(caseFolder.Code);

            var folder = this._realm.Find<Model.CaseFolder>(caseFolder.Code);
            if (folder != null)
            {
                this._realm.Write(() =>
                {
                    this._realm.Remove(folder);
                });
            }

            MessagingCenter.Send(ApplicationBase.Current, "CaseFoldersChangedAction");
        }
    }
}

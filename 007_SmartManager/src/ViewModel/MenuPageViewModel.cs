/*
 * Builds the app's single flat menu from folders kept in Realm, and rebuilds it whenever those
 * folders or the mobility items change. The constructor makes the fixed internal rows and reads
 * the cache. ReloadDocFolders and loadCaseFolders fetch folders from the server only when online
 * and signed in, hand them to FolderHelper for Realm, then call ResetFoldersFromCache. That method
 * matches rows by Code through sync and passes them to resetMenuItems, which joins the groups and
 * marks the last row of each. Other loaders replace the stored users or cases, and
 * SetDelegatedUser switches Settings.CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Properties;
using SmartManager.Repository;
using SmartManager.Tools;
using Xamarin.Forms;
using BelralioResources = Belralio.Resources.BelralioResources;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.ViewModel
{
    /// <summary>
    /// The menu: the task folders with their counts, the internal lists, the case and analytics
    /// folders, the Belralio lists and the mobility processes, in one flat list.
    /// </summary>
    public class MenuPageViewModel : BaseViewModel
    {
        /// <summary>
        /// A Realm instance is tied to the thread that opened it, so the methods here that touch
        /// it, including after an await, need to run on that same thread.
        /// </summary>
        private readonly Realm _realm;

        /// <summary>
        /// The fixed rows are built once and reused in every rebuild, so their identity and any
        /// state set on them survive.
        /// </summary>
        private readonly MenuItemViewModel _allInboxItem;
        private readonly MenuItemViewModel _doneItem;
        private readonly MenuItemViewModel _outboxItem;
        private readonly MenuItemViewModel _favoritesItem;
        private readonly MenuItemViewModel _casesItem;
        private readonly MenuItemViewModel _analyticsItem;
        private readonly MenuItemViewModel[] _belralioItems;
        /// <summary>
        /// Plain lists, so changes to them show only after resetMenuItems copies them into
        /// MenuItems.
        /// </summary>
        private List<MenuItemViewModel> _caseItems = new List<MenuItemViewModel>();
        private List<MenuItemViewModel> _analyticsItems = new List<MenuItemViewModel>();

        private string _userName;
        private string _photoUrl;
        private MenuItemViewModel _currentFolder;
        private Command _refreshFoldersCommand;

        public MenuPageViewModel()
        {
            _realm = RealmHelper.GetInstance();

            _allInboxItem = new MenuItemViewModel { Code = "INTERNAL_ALL_INBOX", Name = Resources.AllInbox, Icon = "document.png" };
            _doneItem = new MenuItemViewModel { Code = "INTERNAL_DONE", Name = Resources.Done, Icon = "sm_done_toolbar.png" };
            _outboxItem = new MenuItemViewModel { Code = "INTERNAL_OUTBOX", Name = Resources.TasksFromMe, Icon = "sm_send.png" };
            _favoritesItem = new MenuItemViewModel { Code = "INTERNAL_FAVORITES", Name = Resources.Favorites, Icon = "sm_star.png" };
            _casesItem = new MenuItemViewModel { Code = "INTERNAL_CASES", Name = Resources.Cases, Icon = "file.png" };
            _analyticsItem = new MenuItemViewModel { Code = "INTERNAL_ANALYTICS", Name = Resources.Analytics, Icon = "sm_view_column.png" };
            _belralioItems = new[]
            {
                new MenuItemViewModel { Code = "INTERNAL_FEED", Name = BelralioResources.Feed, Icon = "public.png" },
                new MenuItemViewModel { Code = "INTERNAL_CHATS", Name = BelralioResources.Chats, Icon = "add_comment.png" },
                new MenuItemViewModel { Code = "INTERNAL_PROFILE", Name = BelralioResources.Profile, Icon = "profile.png" }
            };

            MenuItems = new ObservableCollectionFast<MenuItemViewModel>();
            InboxItems = new ObservableCollectionFast<MenuItemViewModel>();
            MobilityItems = new ObservableCollectionFast<MenuItemViewModel>();
            // Any change to the mobility collection, from anywhere, rebuilds the whole flat menu.
            MobilityItems.CollectionChanged += (sender, e) => resetMenuItems();

            UpdateAuthenticatedPhoto();
            ResetFoldersFromCache();
        }

        public string UserName
        {
            get => _userName;
            set => SetPropertyChanged(ref _userName, value);
        }

        public string PhotoUrl
        {
            get => _photoUrl;
            set => SetPropertyChanged(ref _photoUrl, value);
        }

        /// <summary>
        /// Read from Settings.CurrentUser on each get; it raises no change event of its own when
        /// the current user changes.
        /// </summary>
        public string ImageColor => Settings.CurrentUser.Color;

        public ObservableCollectionFast<MenuItemViewModel> MenuItems { get; }

        /// <summary>
        /// The task folders; the Active folder has the empty Code.
        /// </summary>
        public ObservableCollectionFast<MenuItemViewModel> InboxItems { get; }

        public ObservableCollectionFast<MenuItemViewModel> MobilityItems { get; }

        public MenuItemViewModel CurrentFolder
        {
            get => _currentFolder;
            set => SetPropertyChanged(ref _currentFolder, value);
        }

        /// <summary>
        /// Created on first use and kept. The Busy scope spans both loads: the task folders first,
        /// then the case and analytics folders.
        /// </summary>
        public Command RefreshFoldersCommand => _refreshFoldersCommand ?? (_refreshFoldersCommand = new Command(async () =>
        {
            using (new Busy(this))
            {
                await ReloadDocFolders();
                await loadCaseFolders();
            }
        }));

        /// <summary>
        /// Loads the task folders and their counts into Realm (when online) and shows the stored ones.
        /// </summary>
        public async Task ReloadDocFolders()
        {
            // Offline or signed out, only the folders already in Realm are shown.
            if (ApplicationBase.IsNetworkReachable && Settings.IsAutenticated)
            {
                new FolderHelper().ResetRealmFolders(await FolderRepository.GetFolders(DocumentFilter.GetInstance()));
            }
            ResetFoldersFromCache();
            // The Active folder, whose code is empty, supplies the unread count; for example, an
            // Active count of 7 gives AllUnreadedCount 7. Without that folder the count is 0.
            DocumentFilter.GetInstance().AllUnreadedCount = InboxItems.FirstOrDefault(i => i.Code == string.Empty)?.Count ?? 0;
        }

        /// <summary>
        /// Rebuilds the menu from the task, case and analytics folders stored in Realm. Rows whose
        /// code stays keep their view model, so CurrentFolder stays in the list.
        /// </summary>
        public void ResetFoldersFromCache()
        {
            // sync builds its whole list from InboxItems (ToList) before Reset runs, so the rows
            // it reuses are the ones that were already in the collection.
            InboxItems.Reset(sync<MenuTaskItemViewModel>(InboxItems, _realm.All<Folder>().ToList(), "document.png"));
            _caseItems = sync<MenuCaseItemViewModel>(_caseItems, _realm.All<CaseFolder>().ToList(), "file.png");
            _analyticsItems = sync<MenuAnalyticsItemViewModel>(_analyticsItems, _realm.All<AnalyticsFolder>().ToList(), "sm_view_column.png");
            resetMenuItems();
        }

        /// <summary>
        /// Loads the server properties (ItVersion, ExistsHelper...) into Settings.
        /// </summary>
        public async Task LoadProperties()
        {
            var properties = await PropertiesRepository.GetProperties();
            if (properties != null)
            {
                Settings.Properties = properties;
                DocumentFilter.GetInstance().HelperExec = properties.ExistsHelper;
            }
            // Set even when no properties came back, so the flag means the load was attempted, not
            // that it succeeded.
            Settings.IsPropertiesLoaded = true;
        }

        /// <summary>
        /// Replaces the stored users, whose names and photos the task and case screens show.
        /// </summary>
        public async void LoadUsers()
        {
            var users = await UserRepository.GetUsers();
            if (users == null)
            {
                return;
            }

            // In one write transaction every stored user is removed and the new list is added, so
            // the store mirrors the last answer; a null answer leaves it untouched.
            _realm.Write(() =>
            {
                _realm.RemoveAll<UserInfo>();
                foreach (var user in users)
                {
                    _realm.Add(user);
                }
            });
            // Recomputed because the photo name now comes from the new users.
            UpdateAuthenticatedPhoto();
        }

        /// <summary>
        /// Replaces the stored cases, then loads the case and analytics folders.
        /// </summary>
        public async void LoadCases()
        {
            var cases = await CaseRepository.GetCases();
            // A null answer keeps the stored cases, but the folders are still loaded.
            if (cases != null)
            {
                _realm.Write(() =>
                {
                    _realm.RemoveAll<Case>();
                    foreach (var item in cases)
                    {
                        _realm.Add(item);
                    }
                });
            }
            await loadCaseFolders();
        }

        /// <summary>
        /// Acts on behalf of the user, who delegated their rights to the signed-in one. On failure the
        /// signed-in user becomes the current user again.
        /// </summary>
        public async Task<bool> SetDelegatedUser(User user)
        {
            var response = await DelegatedUserRepository.SelectUser(user.Id);
            // Success needs a non-null answer with a SUCCESS entry that Convert.ToBoolean reads as
            // true, such as true or "True". A missing key or a false value leads to the fallback.
            if (response != null && response.TryGetValue("SUCCESS", out var success) && Convert.ToBoolean(success))
            {
                Settings.CurrentUser = user;
                UserName = user.Name;
                UpdateAuthenticatedPhoto();
                return true;
            }

            // Falls back to the signed-in user from Settings, with the photo name taken from the
            // stored users.
            Settings.CurrentUser = new User { Id = Settings.UserId, Name = Settings.UserName, PhotoName = photoName(Settings.UserId) };
            return false;
        }

        public void UpdateAuthenticatedPhoto()
        {
            var user = Settings.CurrentUser;
            // The stored user's photo name wins over the one on the User; with neither, PhotoUrl
            // is null.
            var photo = photoName(user.Id) ?? user.PhotoName;
            PhotoUrl = string.IsNullOrEmpty(photo) ? null : WebServiceHelper.GetContentFileUrl(photo);
        }

        public async void DeleteCaseFolder(MenuCaseItemViewModel item)
        {
            // The server delete comes first. The local folder is removed only when Success is
            // true, and a null result shows the generic message.
            var result = await CaseRepository.DeleteFolder(item.Code);
            if (result?.Success != true)
            {
                ApplicationBase.Current.ShowToast(result?.ErrorMessage ?? Resources.UnableToPerformAction);
                return;
            }
            // Find looks up by primary key, so the row's Code is used as the CaseFolder key.
            removeFolder(_realm.Find<CaseFolder>(item.Code));
        }

        public async void DeleteAnalyticsFolder(MenuAnalyticsItemViewModel item)
        {
            var result = await AnalyticsRepository.DeleteFolder(item.Code);
            if (result?.Success != true)
            {
                ApplicationBase.Current.ShowToast(result?.ErrorMessage ?? Resources.UnableToPerformAction);
                return;
            }
            removeFolder(_realm.Find<AnalyticsFolder>(item.Code));
        }

        private void removeFolder(RealmObject folder)
        {
            // A folder already missing from Realm still leads to a rebuild.
            if (folder != null)
            {
                _realm.Write(() => _realm.Remove(folder));
            }
            ResetFoldersFromCache();
        }

        private async Task loadCaseFolders()
        {
            if (!ApplicationBase.IsNetworkReachable || !Settings.IsAutenticated)
            {
                return;
            }

            var helper = new FolderHelper();
            // Case folders and then analytics folders are fetched and written in turn, and the
            // menu is rebuilt once after both.
            helper.ResetRealmFolders(await CaseRepository.GetFolders(CancellationToken.None));
            helper.ResetRealmFolders(await AnalyticsRepository.GetFolders(CancellationToken.None));
            ResetFoldersFromCache();
        }

        private string photoName(string userId)
        {
            // Returns the first stored user with that id; if none matches, the result is null.
            return _realm.All<UserInfo>().FirstOrDefault(u => u.Id == userId)?.PhotoName;
        }

        private static List<MenuItemViewModel> sync<T>(IEnumerable<MenuItemViewModel> items, IEnumerable<IFolder> folders, string icon)
            where T : MenuItemViewModel, new()
        {
            // Rows follow the folders' Index order, and a row whose Code matches an existing one
            // is reused with the new Name and Count. For example, rows A and B with folders C
            // (index 0) and B (index 1) give [new C, old B], and A is dropped.
            return folders.OrderBy(folder => folder.Index).Select(folder =>
            {
                var item = items.FirstOrDefault(i => i.Code == folder.Code) ?? new T { Code = folder.Code, Icon = icon };
                item.Name = folder.Name;
                item.Count = folder.Count;
                return item;
            }).ToList();
        }

        private void resetMenuItems()
        {
            // Group order fixes the menu order: task folders framed by the all-inbox row and the
            // done, outbox and favourites rows, then cases, analytics, the Belralio lists and the
            // mobility processes.
            var groups = new[]
            {
                new[] { _allInboxItem }.Concat(InboxItems).Concat(new[] { _doneItem, _outboxItem, _favoritesItem }).ToList(),
                new[] { _casesItem }.Concat(_caseItems).ToList(),
                new[] { _analyticsItem }.Concat(_analyticsItems).ToList(),
                _belralioItems.ToList(),
                MobilityItems.ToList()
            };
            foreach (var group in groups)
            {
                for (var i = 0; i < group.Count; i++)
                {
                    // Only the final row of each group is marked last; in a group of three, index
                    // 2 alone gets true, and an empty group marks nothing.
                    group[i].IsLast = i == group.Count - 1;
                }
            }
            // A single Reset replaces MenuItems with all groups flattened in order.
            MenuItems.Reset(groups.SelectMany(group => group).ToList());
        }
    }
}

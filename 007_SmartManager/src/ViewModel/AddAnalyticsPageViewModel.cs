/*
 * View model for adding an analytics item. It holds the target folder and a name-sorted list of
 * all locally cached users to choose from. The list is filled once in the constructor from the
 * Realm instance taken when the fields are initialised, so it shows the cache as it was when the
 * view model was created.
 */
using Common.CoreStandard.Tools;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Repository;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Model;

namespace SmartManager.ViewModel
{
    public class AddAnalyticsPageViewModel : AnalyticsViewModel
    {
        private Realm _realm = RealmHelper.GetInstance();
        private AnalyticsFolder _folder;
        private ObservableCollectionFast<User> _allUsers = new ObservableCollectionFast<Common.CoreStandard.Model.User>();
        public AddAnalyticsPageViewModel()
        {
            // ToList loads the UserInfo rows first, so they are sorted by Name in memory before
            // each one is converted to a User.
            var allUsers = _realm.All<UserInfo>().ToList().OrderBy(i => i.Name);
            AllUsers.Reset(allUsers.Select(info => info.ToUser()).ToList());
        }

        public ObservableCollectionFast<User> AllUsers
        {
            get => _allUsers;
            set => SetPropertyChanged(ref _allUsers, value);
        }

        public AnalyticsFolder Folder
        {
            get => _folder;
            set => SetPropertyChanged(ref _folder, value);
        }

        public async Task<bool> AddAnalytics()
        {
            return true;
        }

    }
}

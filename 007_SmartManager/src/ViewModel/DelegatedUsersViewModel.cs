/*
 * Holds a bindable list of users. AllUsers starts null and the constructor does not fill it, so
 * callers must assign it.
 */
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Repository;

namespace SmartManager.ViewModel
{
    public class DelegatedUsersViewModel : BaseViewModel
    {

        private ObservableCollectionFast<User> _allUsers;

        public ObservableCollectionFast<User> AllUsers
        {
            get { return _allUsers; }
            set { SetPropertyChanged(ref _allUsers, value); }
        }

        public DelegatedUsersViewModel()
        {
        }
    }
}

/*
 * Lets the user pick another user from the locally cached list and a date range, then asks the
 * repository to delegate rights to that user. The constructor loads all UserInfo records, sorted
 * by name, into AllUsers. Picking a user fills UserName and UserPhoto. SelectedUser must be set
 * before DelegateRights is called, because its Id is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Realms;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Repository;
using Xamarin.Forms;

namespace SmartManager.ViewModel
{
    public class DelegateRightsViewModel : BaseViewModel
    {
        /// <summary>
        /// The Realm instance is kept for the life of the view model.
        /// </summary>
        private Realm _realm;

        public DelegateRightsViewModel()
        {
            _realm = RealmHelper.GetInstance();
            var users =
                _realm.All<UserInfo>().ToList().OrderBy(i => i.Name);
            AllUsers.Reset(users.Select(info => info.ToUser()).ToList());
        }
        private ObservableCollectionFast<User> _allUsers = new ObservableCollectionFast<User>();

        public ObservableCollectionFast<User> AllUsers
        {
            get { return _allUsers; }
            set { SetPropertyChanged(ref _allUsers, value); }
        }

        private User _selectedUser;
        public User SelectedUser
        {
            get {  return _selectedUser; }
            // The value must be non-null, because its Name and PhotoUrl are read right away.
            // SelectedUser itself raises no change notice.
            set
            {
                _selectedUser = value;
                UserName = value.Name;
                UserPhoto = value.PhotoUrl;
            }
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set { SetPropertyChanged(ref _userName, value); }
        }


        private string _userPhoto;
        public string UserPhoto
        {
            get { return _userPhoto; }
            set { SetPropertyChanged(ref _userPhoto, value); }
        }

        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set { SetPropertyChanged(ref _dateFrom, value); }
        }

        private DateTime _dateTo; 
        public DateTime DateTo
        {
            get { return _dateTo; }
            set { SetPropertyChanged(ref _dateTo, value); }
        }

        public async Task<bool> DelegateRights()
        {
            DateTime dateFrom = DateFrom;
            // An end date left at its default MinValue means no end, so it becomes MaxValue.
            DateTime dateTo = DateTo == DateTime.MinValue ? DateTime.MaxValue : DateTo;
            Dictionary<string, object> result = await DelegatedUserRepository.DelegateRights(SelectedUser.Id, dateFrom, dateTo);
            // Returns true only when a result came back with a "SUCCESS" entry that is a true
            // bool.
            return result != null && result.TryGetValue("SUCCESS", out object val) && ((bool)val);
        }
    }
}

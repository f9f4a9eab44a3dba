/*
 * Builds a header item for a group of subtasks that belong to one user id and gives it a display
 * name. The current user gets the fixed TasksFromMe resource text, and any other user is looked up
 * by id in the Realm store.
 */
using System.Linq;

namespace SmartManager.ViewModel
{
    public class SubtaskGroupViewModel : DetailViewModel
    {
        public SubtaskGroupViewModel()
        {

        }

        public SubtaskGroupViewModel(string userId) : this()
        {
            UserId = userId;

            if (userId == Helpers.Settings.CurrentUser.Id)
                UserName = Properties.Resources.TasksFromMe;
            else
            {
                // Scans the stored UserInfo records for a matching id; if none is found, UserName
                // stays null.
                var user = Helpers.RealmHelper.GetInstance().All<Model.UserInfo>().FirstOrDefault(u => u.Id == userId);
                if (user != null)
                    UserName = user.Name;
            }
        }

        private string _userId;
        public string UserId
        {
            get => _userId;
            set => SetPropertyChanged(ref _userId, value);
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set => SetPropertyChanged(ref _userName, value);
        }
    }

}

using Common.CoreStandard.Model;

namespace Common.CoreStandard.ViewModel
{
    /// <summary>
    /// A user in a list where several users can be chosen.
    /// </summary>
    public class UserSelectableViewModel : BaseViewModel
    {
        private bool _isSelected;

        public UserSelectableViewModel(User user)
        {
            User = user;
        }

        public User User { get; }

        public string Name => User.Name;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetPropertyChanged(ref _isSelected, value); }
        }
    }
}

using System;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Picks one user from a list filtered by name. The chosen user is reported with OnUserChoosed; a page pushed onto a
    /// navigation stack then closes, a page that is the root of a modal is closed by its caller.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseUserPage : ChooseUserPageXaml
    {
        public ChooseUserPage(ObservableCollectionFast<User> allUsers, string title, string placeholder)
        {
            ViewModel.Title = title;
            ViewModel.Placeholder = placeholder;
            ViewModel.AllUsers = allUsers ?? new ObservableCollectionFast<User>();
            ViewModel.FilteredUsers.Reset(ViewModel.AllUsers);
            InitializeComponent();
        }

        public event EventHandler<UserChooseEventArgs> OnUserChoosed;

        void onSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.FilterUsers(e.NewTextValue);
        }

        async void onUserTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            OnUserChoosed?.Invoke(this, new UserChooseEventArgs(e.Item as User));

            if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync();
            }
        }
    }

    public class ChooseUserPageXaml : BaseContentPage<ChooseUserViewModel>
    {
    }

    public class UserChooseEventArgs : EventArgs
    {
        public UserChooseEventArgs(User currentUser)
        {
            CurrentUser = currentUser;
        }

        public User CurrentUser { get; }
    }
}

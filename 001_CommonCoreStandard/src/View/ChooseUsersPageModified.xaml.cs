/*
 * The constructor builds a selectable item for each user, marks those whose Id is among the
 * preselected users, and then fills the filtered list from all items. Each tap flips an item's
 * IsSelected and keeps ViewModel.SelectedUsers in step with it. The choose button copies the
 * selected items' users into a new collection for the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// Picks several users: a tap selects or clears a user; the toolbar button reports the selection with
    /// OnUsersChoosed and closes the page when it was pushed onto a navigation stack.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseUsersPageModified : ChooseUsersPageModifiedXaml
    {
        public ChooseUsersPageModified(IEnumerable<User> allUsers, IEnumerable<User> selectedUsers, string title, string placeholder)
        {
            ViewModel.Title = title;
            ViewModel.Placeholder = placeholder;
            // Matching by Id, not by reference, lets the preselected users come from a different
            // list; a null list counts as empty.
            var selectedIds = new HashSet<string>(selectedUsers?.Select(user => user.Id) ?? Enumerable.Empty<string>());
            foreach (var user in allUsers ?? Enumerable.Empty<User>())
            {
                var item = new UserSelectableViewModel(user) { IsSelected = selectedIds.Contains(user.Id) };
                ViewModel.AllUsers.Add(item);
                if (item.IsSelected)
                {
                    // Preselected items enter SelectedUsers in the order of allUsers, not in the
                    // order of selectedUsers.
                    ViewModel.SelectedUsers.Add(item);
                }
            }

            ViewModel.FilteredUsers.Reset(ViewModel.AllUsers);
            InitializeComponent();
        }

        public event EventHandler<UsersChooseEventArgs> OnUsersChoosed;

        void onSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.FilterUsers(e.NewTextValue);
        }

        void onUserTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // The row's selection is cleared first so it does not stay highlighted; a tapped item
            // that is not a UserSelectableViewModel is then ignored.
            if (!(e.Item is UserSelectableViewModel item))
            {
                return;
            }

            item.IsSelected = !item.IsSelected;
            if (item.IsSelected)
            {
                ViewModel.SelectedUsers.Add(item);
            }
            else
            {
                ViewModel.SelectedUsers.Remove(item);
            }
        }

        async void onChooseClicked(object sender, EventArgs e)
        {
            // A new collection, so the handler's list is not changed by later taps on this page.
            var selectedItems = new ObservableCollectionFast<User>(ViewModel.SelectedUsers.Select(item => item.User));
            OnUsersChoosed?.Invoke(this, new UsersChooseEventArgs(selectedItems));

            if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync();
            }
        }
    }

    public class ChooseUsersPageModifiedXaml : BaseContentPage<ChooseUsersViewModelModified>
    {
    }
}

/*
 * Event data carrying the chosen users as an ObservableCollectionFast<User>.
 */
using System;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;

namespace Common.CoreStandard.View
{
    /// <summary>
    /// The users chosen on ChooseUsersPageModified.
    /// </summary>
    public class UsersChooseEventArgs : EventArgs
    {
        public UsersChooseEventArgs(ObservableCollectionFast<User> selectedItems)
        {
            // The collection is kept by reference, not copied.
            SelectedItems = selectedItems;
        }

        public ObservableCollectionFast<User> SelectedItems { get; }
    }
}

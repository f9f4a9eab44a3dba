/*
 * A page for naming a list: its "Next" toolbar item is accepted only when the view model's name is
 * set and matches the entry's text, and then it pushes the channel-editing page. The parameterless
 * constructor marks the list as new, and the view-model constructor marks it as existing.
 * EditListPageXaml gives the partial page a non-generic base bound to HubListViewModel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.ViewModel;
using Acr.UserDialogs;
using Belralio.Resources;

namespace Belralio.View
{
    public class EditListPageXaml : BelralioContentPageBase<HubListViewModel>
    {
        protected EditListPageXaml()
        {
        }

        protected EditListPageXaml(HubListViewModel viewModel) : base(viewModel)
        {
        }
    }

    public partial class EditListPage : EditListPageXaml
    {
        /// <summary>
        /// True only for the parameterless constructor; HubListChannelsEditPage receives it to tell
        /// a new list from one being edited.
        /// </summary>
        private readonly bool _newList;
        
        public EditListPage()
        {
            initialize();
            _newList = true;
        }

        public EditListPage(HubListViewModel viewModel) : base(viewModel)
        {
            initialize();
            _newList = false;
        }

        private void initialize()
        {
            InitializeComponent();

            var nextButton = new ToolbarItem { Text = BelralioResources.Next, Priority = -1 };
            nextButton.Clicked += done;
            ToolbarItems.Add(nextButton);
        }

        void cancel(object sender, EventArgs eventArgs)
        {
            Navigation.PopModalAsync();
        }

        void done(object sender, EventArgs args)
        {
            // Example: Name "Groceries" with entry text "Groceries " fails the exact Equals check,
            // so a toast is shown and navigation is skipped.
            if (string.IsNullOrWhiteSpace(ViewModel.Name) || !ViewModel.Name.Equals(ListName.Text))
            {
                UserDialogs.Instance.Toast(BelralioResources.NeedToSetListName);
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new HubListChannelsEditPage(ViewModel, _newList));
            });
        }
    }
}

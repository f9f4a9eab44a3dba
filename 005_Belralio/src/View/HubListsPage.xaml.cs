/*
 * Shows the user's lists and keeps them in sync with list edits and removals announced through
 * MessagingCenter. The constructor adds a create button only for one app edition and registers the
 * two subscriptions, which the finalizer drops. Loading the page refreshes the view model's
 * elements. Tapping a row opens that list's feed, and the create button opens a modal editor.
 */
using Common.CoreStandard;
using Belralio.Resources;
using Belralio.ViewModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
      [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubListsPage  : HubListsPageXaml
    {

        protected override List<TipInfo> Tips => new List<TipInfo> { new TipInfo{ Title =BelralioResources.MyListsCaps, Description = BelralioResources.DescriptionList }  };

        public HubListsPage()
        {
            this.InitializeComponent();

            var filterItem = new ToolbarItem
            {
                Icon = "plus.png",
                Text = BelralioResources.AddNewList,
            };
            filterItem.Clicked += createList;

            // The create button is only added in the BELRALIO edition; other editions show the lists
            // without it.
            if (ApplicationBase.Current.AppId == "BELRALIO")
            {
                this.ToolbarItems.Add(filterItem);
            }

            // Any "ListEdited" message from the application reloads the whole feed rather than
            // patching one entry.
            MessagingCenter.Subscribe<ApplicationBase>(this, "ListEdited", async (sender) =>
            {
                await ViewModel.ReReadFeed();
            });

            MessagingCenter.Subscribe<HubListViewModel>(this, "ListRemoved", async (sender) =>
            {
                // The message sender is the removed list's own view model, so it is taken out of
                // the shown elements directly.
                ViewModel.Elements.Remove(sender);
            });

        }
        /// <summary>
        /// Runs only when the page is garbage collected.
        /// </summary>
        ~HubListsPage()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "ListEdited");
            MessagingCenter.Unsubscribe<HubListViewModel>(this, "ListRemoved");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            ViewModel.RefreshElements();
        }

        void showListFeed(object sender, ItemTappedEventArgs arguments)
        {
            var listViewModel = arguments.Item as HubListViewModel;
            if (listViewModel == null)
            {
                return;
            }
            if (sender is ListView listView)
            {
                // Clearing the selection keeps the tapped row from staying highlighted.
                listView.SelectedItem = null;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new HubListFeedPage(listViewModel));
            });
        }
        async void createList(object sender, System.EventArgs eventArgs)
        {
            var page = new EditListPage();
            // Only on iOS does the modal editor get an explicit cancel button.
            if (Device.RuntimePlatform == "iOS")
            {
                page.AddCancelButton();
            }
            await Navigation.PushModalAsync(page.WithinNavigationPage());
        }
    }
    /// <summary>
    /// Fixes the page's view model type to HubListsViewModel.
    /// </summary>
    public class HubListsPageXaml : BelralioContentPageBase<HubListsViewModel>
    {
        public HubListsPageXaml()
        {
        }
    }
}

/*
 * Builds the app's tabbed main page. The constructor adds the feed, lists, optional chats and
 * profile tabs, and gives each an icon only on iOS. A page-change handler copies the selected
 * tab's title onto the view model. The first appearance of any instance starts a background
 * reminder sync, and a static flag stops it from starting again in the same process.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard.ViewModel;
using Belralio.Factory;
using Belralio.Helpers;
using Belralio.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
    public partial class MainPage : MainPageXaml
    {
        /// <summary>
        /// Static, so it is shared by every MainPage instance, and later pages skip the sync once
        /// it is set.
        /// </summary>
        private static bool _remindersSynchronized = false;
        /// <summary>
        /// Each read builds a new view model from the factory, keyed by the current channel's code,
        /// and passes it the channel model.
        /// </summary>
        private ProfileViewModel _profileViewModel
        {
            get
            {
                var userModel = Settings.CurrentChannel;
                var profile = DependencyService.Get<IProfileViewModelFactory>().GetViewModel(userModel.Code);
                profile.SetUserModel(userModel);

                return profile;
            }
        }

        public MainPage()
        {
            InitializeComponent();

            // Subscribed before any tab is added, so no selection change is missed.
            CurrentPageChanged += OnCurrentPageChanged;
            
            Children.Add(new HubFeedPage
            {
                Icon = Device.RuntimePlatform == Device.iOS
                    ? "feed_menu.png"
                    : string.Empty
            });
            Children.Add(new HubListsPage
            {
                Icon = Device.RuntimePlatform == Device.iOS
                    ? "list.png"
                    : string.Empty,
            });
            // The chats tab is added only when the current channel has messaging enabled, so there
            // are three or four tabs.
            if (Settings.CurrentChannel.Messaging)
            {
                Children.Add(new ChatsPage
                {
                    Icon = Device.RuntimePlatform == Device.iOS
                        ? "chats.png"
                        : string.Empty,
                });
            }

            Children.Add(new ProfilePage(_profileViewModel)
            {
                Icon = Device.RuntimePlatform == Device.iOS
                    ? "profile_menu.png"
                    : string.Empty,
            });
        }

        /// <remarks>This method exists solely to set the local viewmodel's Title property
        /// in order to accommodate Belralio's  pages</remarks>
        private void OnCurrentPageChanged(object sender, EventArgs eventArgs)
        {
            //No page selected (startup)
            if (CurrentPage == null)
            {
                // There is no selected page yet, so there is no title to copy.
                return;
            }

            ViewModel.Title = CurrentPage.Title;
        }

        /// <summary>
        /// Initiates the Reminder Service, which will subscribe,
        /// sync, then unsubscribe
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_remindersSynchronized)
            {
                return;
            }

            // Set before the task starts, so appearing again while the sync runs does not start a
            // second one, and it stays set even if the sync fails.
            _remindersSynchronized = true;
            // Not awaited, so OnAppearing returns at once and any exception from the sync is not
            // observed here.
            Task.Run(async () =>
            {
                await ReminderService.SyncReminders();
            });
        }
    }

    /// <summary>
    /// Non-generic class between MainPageBase and MainPage, which the partial MainPage derives
    /// from.
    /// </summary>
    public class MainPageXaml : MainPageBase
    {
        public MainPageXaml()
        {
        }
    }
}

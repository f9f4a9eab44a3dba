/*
 * Shows the user's profile page: it refreshes the view model when the page loads and, under
 * conditions, after a "HubAdded" message. On iOS that message-driven refresh waits until the page
 * appears again; on other platforms it runs at once. View model events and toolbar taps push the
 * favorites, notifications or add-hub pages on the main thread. A write-post toolbar button is
 * added only if the current channel allows posting.
 */
#region references

using Belralio.Controls;
using Belralio.Resources;
using Belralio.ViewModel;
using System;
using System.Collections.Generic;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
#endregion

namespace Belralio.View
{
    public partial class ProfilePage
    {

        protected override string TipsKey => "profilepage";

        protected override List<TipInfo> Tips => new List<TipInfo>
        {
            new TipInfo {Title = BelralioResources.YourSubscriptionsCaps, Description = BelralioResources.YourSubscriptionsInfo},
            new TipInfo {Title = BelralioResources.FavoritesCaps, Description = BelralioResources.FavoritesInfo},
            new TipInfo {Title = BelralioResources.ProfilePhoto, Description = BelralioResources.ProfilePhotoInfo},
            new TipInfo {Title = BelralioResources.WritePostCaps, Description = BelralioResources.WritePostInfo},
        };




        public ProfilePage(ProfileViewModel profileViewModel) : base(profileViewModel)
        {
            initializeProfilePage();
        }

        /// <summary>
        /// Set by the HubAdded handler on iOS. OnAppearing refreshes once and then clears it, so
        /// the refresh waits until the page is shown again.
        /// </summary>
        private bool _pendingToRefresh;

        protected override async void OnAppearing()
        {
            if (_pendingToRefresh)
            {
                await ViewModel.RefreshElements();
                _pendingToRefresh = false;
            }

            base.OnAppearing();
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            await ViewModel.RefreshElements();
        }


        protected virtual async void FavoritesTapped(object sender, EventArgs e)
        {

            // The push is sent to the main thread so this handler also works when called from view
            // model events rather than UI taps.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new FavoritesHubFeedPage());
            });
        }

        protected virtual async void NotificationsTapped(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new NotificationsPage());
            });
        }


        private void initializeProfilePage()
        {
            // The view model raises these to ask for navigation. Null sender and args are passed
            // because the handlers never read them.
            ViewModel.OpenFavorites += () => { FavoritesTapped(null, null); };
            ViewModel.OpenNotifications += () => { NotificationsTapped(null, null); };

            InitializeComponent();

            MessagingCenter.Subscribe<ApplicationBase>(this, "HubAdded",
                async app =>
                {
                    // Messages that arrive before the page has initialized are dropped, with no
                    // refresh queued.
                    if (!HasInitialized)
                    {
                        return;
                    }

                    if (Device.RuntimePlatform == Device.iOS)
                        _pendingToRefresh = true;
                    else
                        await ViewModel.RefreshElements();
                });

            // Checked once at construction, so a later change to the channel's posting rights does
            // not add or remove the button.
            if (Settings.CurrentChannel.CanPost)
            {
                ToolbarItems.Add( new ToolbarItem("AddHub", "newhub.png", addHub, ToolbarItemOrder.Primary, 2){Text = BelralioResources.WritePost});
            }
        }

        private void addHub()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new AddHubPage());
            });
        }


        /// <summary>
        /// Drops the HubAdded subscription once the page is finalized.
        /// </summary>
        ~ProfilePage()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "HubAdded");
        }
    }

    public class ProfilePageXaml : BelralioContentPageBase<ProfileViewModel>
    {
        public ProfilePageXaml()
        {
        }

        public ProfilePageXaml(ProfileViewModel viewModel) : base(viewModel)
        {
        }
    }
}

/*
 * Side menu page that lists the user's channels and forwards menu taps to the rest of the app as
 * MessagingCenter messages sent from the current ApplicationBase. When the page is loaded, the
 * view model reloads the user channels. UserChannelView rows call back into OnChannelSelected when
 * tapped, which broadcasts "CurrentChannelChanged" with the chosen view model and then moves the
 * current-channel marker to the tapped row. Help, settings and feedback taps send messages without
 * a payload, while exit calls LogoutUser.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Forms;
using Belralio.Factory;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Belralio.View
{
    public class MenuPageBase : BelralioContentPageBase<MenuPageViewModel>
    {
        /// <summary>
        /// Rows whose detail line OnChannelSelected clears; the list must be set before any row is
        /// tapped, because the loop below reads it without a null check.
        /// </summary>
        protected List<UserChannelView> UserChannelViews;
        
        protected override void OnLoaded()
        {
            base.OnLoaded();

            ViewModel.ReloadUserChannels();
        }

        protected void OnChannelSelected(UserChannelView channelCell, UserChannelViewModel userChannelViewModel)
        {
            // The change is broadcast before the rows are updated, so receivers run before the
            // marker moves.
            MessagingCenter.Send((ApplicationBase)ApplicationBase.Current, "CurrentChannelChanged", userChannelViewModel);

            // Clearing every row first leaves the tapped row as the only one that shows the
            // current-channel marker.
            foreach (var userChannelView in this.UserChannelViews)
            {
                userChannelView.Detail = string.Empty;
            }

            // Same marker text the row constructor uses, so a row looks the same whether marked at
            // build time or on selection.
            channelCell.Detail = BelralioResources.Current + " " + BelralioResources.ChannelLowerCase;
        }

        protected virtual void ExitTapped(object sender, EventArgs e)
        {
            LogoutUser();
        }

        protected virtual void HelpTapped(object sender, EventArgs e)
        {
            MessagingCenter.Send((ApplicationBase)ApplicationBase.Current, "OpenHelpAction");
        }

        protected virtual void SettingsTapped(object sender, EventArgs e)
        {
            MessagingCenter.Send((ApplicationBase)ApplicationBase.Current, "OpenSettingsAction");
        }

        protected virtual void FeedbackTapped(object sender, EventArgs e)
        {
            MessagingCenter.Send((ApplicationBase)ApplicationBase.Current, "OpenFeedbackAction");
        }

        #region Initializations
        public MenuPageBase()
        {
        }

        #endregion
    }

    /// <summary>
    /// One menu row: a round 50x50 channel icon on the left spanning two rows, with the channel
    /// name above a detail line on the right, both in white. The detail starts as the
    /// current-channel marker when the channel's Code matches Settings.CurrentChannel, and after
    /// that it is changed through Detail, which has only a setter. A tap on the icon, either label
    /// or the grid runs tapAction with this row and its view model.
    /// </summary>
    public class UserChannelView : ContentView
    {
        private readonly Label _detailLabel;
        public string Detail
        {
            set
            {
                _detailLabel.Text = value;
            }
        }

        public UserChannelView(UserChannelViewModel userChannelCopy, Action<UserChannelView, UserChannelViewModel> tapAction)
        {
            var grid = new Grid
            {
                ColumnSpacing = 10,
                Padding = new Thickness(10, 10, 5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            
            // The same local image stands in while IconUrl loads and when loading it fails.
            var imgUser = new CachedImage
            {
                Source = userChannelCopy.IconUrl, 
                WidthRequest = 50,
                HeightRequest = 50,
                LoadingPlaceholder = "user_photo.png",
                ErrorPlaceholder = "user_photo.png"
            };
            imgUser.Transformations.Add(new CircleTransformation());

            Label lblName = new Label
            {
                Text = userChannelCopy.Name,
                TextColor = Color.FromHex("#FFFFFF")
            };

            _detailLabel = new Label
            {
                Text = Settings.CurrentChannel.Code == userChannelCopy.Code ?
                            BelralioResources.Current + " " + BelralioResources.ChannelLowerCase
                            : string.Empty,
                TextColor = Color.FromHex("#FFFFFF")
            };

            grid.Children.Add(imgUser, 0, 0);
            // Spanning both rows keeps the icon beside both labels, which sit in rows 0 and 1 of
            // the star-sized column 1.
            Grid.SetRowSpan(imgUser, 2);
            grid.Children.Add(lblName, 1, 0);
            grid.Children.Add(_detailLabel, 1, 1);
            // One shared command, so a tap on any part of the row passes this row and the same
            // view model to tapAction.
            Command command = new Command(() => tapAction(this, userChannelCopy));

            imgUser.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = command
            });
            lblName.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = command
            });
            _detailLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = command
            });
            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = command
            });

            Content = grid;
        }
    }
}

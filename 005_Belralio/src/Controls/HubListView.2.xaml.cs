using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.CoreStandard.Controls;

using Belralio.Resources;

namespace Belralio.Controls
{
    public partial class HubListView : ListView
    {

        public HubListView ()
        {

            // Passing the factory, not a built view, makes the template create a fresh cell for
            // each row; the controls below are never shared between rows.
            ItemTemplate = new DataTemplate(LoadDataTemplate);
        }

        /// <summary>
        /// Looks in this control's own resources first, then falls back to the application's. The
        /// fallback indexer throws KeyNotFoundException rather than returning null, so every key
        /// used here must exist in one of the two dictionaries.
        /// </summary>
        object GetResource(string key)
        {

            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            return Application.Current.Resources[key];

        }

        /// <summary>
        /// Builds one row: a card holding the header, the description, the buttons and their
        /// dividers. All bindings are by name against the row's item, so a renamed property on the
        /// item silently leaves that part blank or inert.
        /// </summary>
        object LoadDataTemplate() 
        {

            // head
            AvatarCircle avatar = new AvatarCircle();
            // The avatar, name and time all bind to OpenChannelCommand, so any of the three opens
            // the channel, while the rest of the card opens the hub.
            avatar.SetBinding(AvatarCircle.AvatarNameProperty, new Binding("ChannelName"));
            avatar.SetBinding(AvatarCircle.ImageCodeProperty, new Binding("IconUrl"));
            avatar.SetBinding(AvatarCircle.AvatarColorProperty, new Binding("AvatarColor"));
            // Reuses the same binding name as the two label taps below; change them together to
            // keep the head consistent.
            avatar.SetBinding(AvatarCircle.TapCommandProperty, new Binding("OpenChannelCommand"));

            TapGestureRecognizer name_tap = new TapGestureRecognizer();
            name_tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenChannelCommand"));

            Label name_label = new Label
            {

                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                GestureRecognizers = 
                {
                    name_tap
                }

            };
            name_label.SetBinding(Label.TextProperty, new Binding("ChannelName"));

            TapGestureRecognizer time_tap = new TapGestureRecognizer();
            time_tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenChannelCommand"));

            Label time_label = new Label
            {

                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = new Color(145d / 255, 153d / 255, 161d/255),
                LineBreakMode = LineBreakMode.NoWrap,
                GestureRecognizers = 
                {
                    time_tap
                }

            };
            // The converter is looked up once, when the template builds a cell; a missing
            // "DateToString" key throws from the application dictionary, and a non-converter
            // resource fails the cast.
            time_label.SetBinding(Label.TextProperty, new Binding("TimeStamp", converter:(IValueConverter)GetResource("DateToString")));

            Grid header = new Grid
            {

                Padding = new Thickness(10, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }

                },
                Children = 
                {
                    { avatar, 0, 1, 0, 2 },
                    { name_label, 1, 0 },
                    { time_label, 1, 1 }
                }

            };

            // InputTransparent lets taps on the description fall through to the card's tap
            // recognizer, so tapping the text still runs OpenHubCommand.
            HtmlView description = new HtmlView
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                InputTransparent = true
            };
            description.SetBinding(HtmlView.TextProperty, new Binding("Description"));

            TapGestureRecognizer card_tap = new TapGestureRecognizer();
            // Comments_button binds the same command, so the comments button and a tap on the card
            // do the same thing.
            card_tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenHubCommand"));

            StackLayout card_content = new StackLayout
            {
                Spacing = 0,
                GestureRecognizers =
                {
                    card_tap
                },
                Children =
                {
                    header,
                    description,
                    new HeaderDivider {  }
                }
            };

            CardView cv = new CardView
            {

                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = card_content

            };


            // footer

            ExtendedButton favorite_button = new ExtendedButton
            {

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                BackgroundColor = Color.Transparent,

                Text = BelralioResources.Favorites,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 0,

                HeightRequest = new OnPlatform<double>
                {

                    Platforms =
                    {

                        new On { Platform = new List<string> { Device.Android, Device.UWP }, Value = "35" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "25" }

                    }

                },
                Font = new OnPlatform<Font>
                {

                    Platforms = 
                    {

                        new On { Platform = new List<string> { Device.iOS, Device.UWP }, Value = "Small" },
                        new On { Platform = new List<string> { Device.Android }, Value = "Micro" }

                    }
                }
            };
            favorite_button.SetBinding(Button.ImageProperty, new Binding("FavoriteIconSource"));
            favorite_button.SetBinding(Button.TextColorProperty, new Binding("FavoriteColor"));
            favorite_button.SetBinding(Button.CommandProperty, new Binding("ChangeFavoriteStatus"));

            ExtendedButton comments_button = new ExtendedButton
            {

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                BackgroundColor = Color.Transparent,

                Text = BelralioResources.Comments,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 0,
                MinimumHeightRequest = 0,

                HeightRequest = new OnPlatform<double>
                {

                    Platforms =
                    {

                        new On { Platform = new List<string> { Device.Android, Device.UWP }, Value = "35" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "25" }

                    }

                },
                Font = new OnPlatform<Font>
                {

                    Platforms =
                    {

                        new On { Platform = new List<string> { Device.iOS, Device.UWP }, Value = "Small" },
                        new On { Platform = new List<string> { Device.Android }, Value = "Micro" }

                    }
                }

            };
            comments_button.SetBinding(Button.TextColorProperty, new Binding("CommentsColor"));
            comments_button.SetBinding(Button.CommandProperty, new Binding("OpenHubCommand"));

            ExtendedButton share_button = new ExtendedButton
            {

                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                BackgroundColor = Color.Transparent,

                Text = BelralioResources.Share,
                FontAttributes = FontAttributes.Bold,
                BorderWidth = 0,

                HeightRequest = new OnPlatform<double>
                {

                    Platforms =
                    {

                        new On { Platform = new List<string> { Device.Android, Device.UWP }, Value = "35" },
                        new On { Platform = new List<string> { Device.iOS }, Value = "25" }

                    }
                },
                Font = new OnPlatform<Font>
                {

                    Platforms =
                    {

                        new On { Platform = new List<string> { Device.iOS, Device.UWP }, Value = "Small" },
                        new On { Platform = new List<string> { Device.Android }, Value = "Micro" }

                    }
                }
            };
            share_button.SetBinding(Button.ImageProperty, new Binding("ShareIconSource"));
            share_button.SetBinding(Button.TextColorProperty, new Binding("ShareColor"));
            share_button.SetBinding(Button.CommandProperty, new Binding("ChangeSharedStatus"));
            // Sharing is hidden, not disabled, when CanPost is false; its grid column still takes
            // a third of the width.
            share_button.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanPost"));

            Grid commands = new Grid
            {

                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }

                },
                Children = 
                {
                    { favorite_button, 0, 0 },
                    { comments_button, 1, 0 },
                    { share_button, 2, 0 }
                }

            };

            // The buttons are appended after the divider added above, so the card reads header,
            // description, divider, buttons, footer divider. Adding them earlier would change that
            // order.
            card_content.Children.Add(commands);
            card_content.Children.Add(new FooterDivider());

            StackLayout mainview = new StackLayout()
            {

                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = (double)GetResource("CardSpacing"),
                Padding = (Thickness)GetResource("CardPadding"),
                Children =
                {
                    cv
                }

            };

            // The list row cannot be selected, so taps act only through the bound commands.
            NonSelectableViewCell result = new NonSelectableViewCell
            {

                View = mainview
                
            };

            return result;

        }

    }
}

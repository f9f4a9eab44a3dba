/*
 * Shows a timeline of hub posts in a ListView, building each row's card in code and loading older
 * posts as the user scrolls to the end. The constructor first fills the view's own
 * ResourceDictionary with a date converter, per-platform card spacing and padding, and three
 * DataTemplates. It then installs a selector that picks one of those templates for each item from
 * its HubType. Every card ends with the same Favorites, Comments and Share button row. Two event
 * handlers share the view's state: selecting a HubViewModel pushes its HubPage and clears the
 * selection, and the last item appearing runs the binding context's LoadPreviousElementsCommand at
 * most once every three seconds.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using Common;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Converters;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.View;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace Belralio.Controls
{
    public partial class HubListView : ListView
    {
        /// <summary>
        /// Time of the last load of older posts, set at construction too, so no load can start
        /// within three seconds of the list being created.
        /// </summary>
        DateTime _lastDateTimeOnLoading;
        /// <summary>
        /// The grey used for timestamps, the rehub context line and the quote frame outline;
        /// LoadHubTemplate builds the same colour inline from 145/255, 153/255 and 161/255.
        /// </summary>
        private static readonly Color SubtleTextColor = Color.FromRgb(145, 153, 161);
        /// <summary>
        /// RetainElement gives each item its own cell instead of recycling cells, so a cell built
        /// from one template is never reused for an item whose HubType asks for another.
        /// </summary>
        public HubListView() : base(ListViewCachingStrategy.RetainElement)
        {
            _lastDateTimeOnLoading = DateTime.Now;
            // The resources must exist before the selector below runs, because onSelectTemplate
            // indexes Resources by key and the template loaders read CardSpacing, CardPadding and
            // DateToString from them.
            InitializeComponent();

            // The selector delegate defers to onSelectTemplate for each item, and the resulting
            // Template becomes the list's ItemTemplate.
            ItemTemplate = new DataTemplateSelector() { Selector = (item) => onSelectTemplate(item) }.Template;
        }

        /// <summary>
        /// Registers resources under the keys the templates look up, sets the list's row options
        /// and wires the two handlers. The OnPlatform casts resolve immediately for the current
        /// platform, so Android gets padding 4,6 and spacing 4, iOS and UWP get padding 0,0,0,8 and
        /// spacing 0, and any other platform gets the unset Default, zero. The DataTemplates only
        /// keep a reference to their loader methods, which run later for each cell.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("DateToString", new DateToStringShort());

            var cardPadding = new OnPlatform<Thickness>();
            cardPadding.Platforms.Add(new On { Platform = new List<string> { "iOS", "UWP" }, Value = "0,0,0,8" });
            cardPadding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "4,6" });
            resources.Add("CardPadding", (Thickness)cardPadding);

            var cardSpacing = new OnPlatform<double>();
            cardSpacing.Platforms.Add(new On { Platform = new List<string> { "iOS", "UWP" }, Value = "0" });
            cardSpacing.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "4" });
            resources.Add("CardSpacing", (double)cardSpacing);

            resources.Add("HubTemplate", new DataTemplate(LoadHubTemplate));
            resources.Add("RehubTemplate", new DataTemplate(LoadRehubTemplate));
            resources.Add("QuoteTemplate", new DataTemplate(LoadQuoteTemplate));

            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
            ItemAppearing += onHubOnScreenAppearing;
            ItemSelected += hubListOnItemSelected;
        }

        /// <summary>
        /// For example, a HubViewModel with HubType "Q" gets QuoteTemplate, "S" gets RehubTemplate,
        /// and "X", an empty string or null all fall to the default branch and get HubTemplate.
        /// </summary>
        private DataTemplate onSelectTemplate(object item)
        {
            // Items that are not HubViewModel, null included, still get a card rather than no
            // template.
            var hubViewModel = item as HubViewModel;
            if (hubViewModel == null)
                return (DataTemplate)Resources["HubTemplate"];

            // On fait le choix sur le type en dur ici mais on pourrait affiner aussi sur la propriété d'un enum si besoin est dans le futur
            // ou être plus fin que le simple HubType a "S" ou a "Q"
            switch (hubViewModel.HubType)
            {
                case "S":
                    return (DataTemplate)Resources["RehubTemplate"];
                case "Q":
                    return (DataTemplate)Resources["QuoteTemplate"];
                default:
                    return (DataTemplate)Resources["HubTemplate"];
            }
        }

        /// <summary>
        /// Looks a key up in this view's resources, then in the application's. The application
        /// fallback uses the indexer, which throws KeyNotFoundException when the key is absent
        /// there, unlike FindResource below, which returns null.
        /// </summary>
        object GetResource(string key)
        {

            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            return Application.Current.Resources[key];

        }

        /// <summary>
        /// Builds the default card: a header with avatar, channel name and time, the HTML
        /// description, a divider, the action buttons and a closing divider, all inside a CardView
        /// wrapped in a padded StackLayout. Every binding path is resolved against the cell's item,
        /// normally a HubViewModel.
        /// </summary>
        object LoadHubTemplate()
        {

            // head
            AvatarCircle avatar = new AvatarCircle();
            // The avatar opens the channel through its own TapCommand property, while the name and
            // time labels below each get their own TapGestureRecognizer bound to the same
            // OpenChannelCommand.
            avatar.SetBinding(AvatarCircle.AvatarNameProperty, new Binding("ChannelName"));
            avatar.SetBinding(AvatarCircle.ImageCodeProperty, new Binding("IconUrl"));
            avatar.SetBinding(AvatarCircle.AvatarColorProperty, new Binding("AvatarColor"));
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
            // TimeStamp is shown through the DateToStringShort converter registered as
            // DateToString.
            time_label.SetBinding(Label.TextProperty, new Binding("TimeStamp", converter:(IValueConverter)GetResource("DateToString")));

            // The avatar sits in column 0 and spans both rows (left 0, right 1, top 0, bottom 2),
            // the name takes column 1 row 0 and the time column 1 row 1; the star column lets long
            // names wrap instead of pushing past the card.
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

            // InputTransparent keeps the HTML view from taking touches, leaving a tap on the text
            // to the card-wide OpenHubCommand recognizer added below.
            HtmlView description = new HtmlView
            {
                Margin = new Thickness(10, 5),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                InputTransparent = true
            };
            description.SetBinding(HtmlView.TextProperty, new Binding("Description"));

            TapGestureRecognizer card_tap = new TapGestureRecognizer();
            card_tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenHubCommand"));

            // Children here end with the header divider; the button grid and footer divider are
            // appended further down, giving the same order as the other two templates.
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
            // The HeightRequest and Font OnPlatform blocks above resolve on assignment: Android
            // and UWP get height 35, iOS 25; iOS and UWP get the Small font, Android Micro.
            favorite_button.SetBinding(Button.ImageProperty, new Binding("FavoriteIconSource"));
            favorite_button.SetBinding(Button.TextColorProperty, new Binding("FavoriteColor"));
            favorite_button.SetBinding(Button.CommandProperty, new Binding("ChangeFavoriteStatus"));

            // Comments has no icon binding and opens the hub with the same OpenHubCommand as a tap
            // on the card.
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
            // Share is hidden whenever the item's CanPost is false, leaving its third column
            // empty.
            share_button.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanPost"));

            // Three equal star columns place Favorites, Comments and Share at columns 0, 1 and 2
            // of a single row.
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

            card_content.Children.Add(commands);
            card_content.Children.Add(new FooterDivider());

            // Spacing and padding come from the platform-resolved resources, so the gap between
            // cards differs by platform without touching the card itself.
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

            // The finished StackLayout is returned inside a NonSelectableViewCell, as in the other
            // two templates.
            NonSelectableViewCell result = new NonSelectableViewCell
            {

                View = mainview
                
            };

            return result;

        }

        /// <summary>
        /// Builds the card for a quoted hub: the quoting channel's header and text, then the quoted
        /// post's header and text inside an outlined Frame, then the shared action row. The string
        /// overload of SetBinding binds each path against the cell's item.
        /// </summary>
        private ViewCell LoadQuoteTemplate()
        {
            var cell = new NonSelectableViewCell();

            var cellLayout = new StackLayout();
            // FindResource returns null for a missing key, and the unboxing cast would then throw,
            // so CardSpacing and CardPadding must be registered before a cell is built.
            cellLayout.Spacing = (double)FindResource("CardSpacing");
            cellLayout.Padding = (Thickness)FindResource("CardPadding");

            var card = new CardView();

            var cardContent = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Channel header
            var channelHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(10, 5)
            };
            // Here the whole header row carries the OpenChannelCommand tap, so the avatar below
            // needs no TapCommand of its own.
            var openChannelTap = new TapGestureRecognizer();
            openChannelTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenChannelCommand");
            channelHeader.GestureRecognizers.Add(openChannelTap);

            var channelAvatar = new AvatarCircle();
            channelAvatar.SetBinding(AvatarCircle.AvatarNameProperty, "ChannelName");
            channelAvatar.SetBinding(AvatarCircle.ImageCodeProperty, "IconUrl");
            channelAvatar.SetBinding(AvatarCircle.AvatarColorProperty, "AvatarColor");
            channelHeader.Children.Add(channelAvatar);

            var channelInfo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            channelInfo.Children.Add(CreateNameLabel("ChannelName"));
            channelInfo.Children.Add(CreateTimeLabel("TimeStamp"));
            channelHeader.Children.Add(channelInfo);
            cardContent.Children.Add(channelHeader);

            // Post text
            var description = new HtmlView { Margin = new Thickness(10, 5) };
            // The tap is attached to the description only, so tapping the quoted frame's text does
            // not open this hub.
            description.SetBinding(HtmlView.TextProperty, "Description");
            var openHubTap = new TapGestureRecognizer();
            openHubTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenHubCommand");
            description.GestureRecognizers.Add(openHubTap);
            cardContent.Children.Add(description);

            // Quoted source post
            var sourceFrame = new Frame
            {
                OutlineColor = SubtleTextColor,
                HasShadow = false,
                Margin = new Thickness(10, 5),
                Padding = new Thickness(2)
            };
            // The quoted post repeats the header layout with Source-prefixed paths and a tighter
            // 5-unit padding.
            var sourceContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            var sourceHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 5)
            };
            // Tapping the quoted post's header opens the source channel, not the quoting one.
            var openSourceChannelTap = new TapGestureRecognizer();
            openSourceChannelTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSourceChannelCommand");
            sourceHeader.GestureRecognizers.Add(openSourceChannelTap);

            var sourceAvatar = new AvatarCircle();
            sourceAvatar.SetBinding(AvatarCircle.AvatarNameProperty, "SourceChannelName");
            sourceAvatar.SetBinding(AvatarCircle.ImageCodeProperty, "SourceIconUrl");
            sourceAvatar.SetBinding(AvatarCircle.AvatarColorProperty, "SourceAvatarColor");
            sourceHeader.Children.Add(sourceAvatar);

            var sourceInfo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            sourceInfo.Children.Add(CreateNameLabel("SourceChannelName"));
            // The quoted post's time comes from SourceTimeStamp, formatted by the same converter
            // as the quoting post's TimeStamp.
            sourceInfo.Children.Add(CreateTimeLabel("SourceTimeStamp"));
            sourceHeader.Children.Add(sourceInfo);
            sourceContent.Children.Add(sourceHeader);

            var sourceDescription = new HtmlView { Margin = new Thickness(10, 5) };
            sourceDescription.SetBinding(HtmlView.TextProperty, "SourceDescription");
            sourceContent.Children.Add(sourceDescription);

            sourceFrame.Content = sourceContent;
            cardContent.Children.Add(sourceFrame);

            // The divider, the action grid from createActions and the footer divider close the
            // card in the same order as in LoadHubTemplate.
            cardContent.Children.Add(new HeaderDivider());

            var actions = createActions();
            cardContent.Children.Add(actions);
            cardContent.Children.Add(new FooterDivider());

            card.Content = cardContent;
            cellLayout.Children.Add(card);
            cell.View = cellLayout;
            return cell;
        }

        /// <summary>
        /// The card of a shared hub: who shared it, then the source hub's channel, time and text.
        /// </summary>
        private ViewCell LoadRehubTemplate()
        {
            // The top line of the card, its formatted text bound from Context; a tap on it opens
            // the channel that shared the hub.
            var context = new Label
            {
                Margin = new Thickness(10, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = SubtleTextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap
            };
            // FormattedTextProperty expects a FormattedString, so the item's Context must supply
            // one rather than plain text.
            context.SetBinding(Label.FormattedTextProperty, "Context");
            var openChannelTap = new TapGestureRecognizer();
            openChannelTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenChannelCommand");
            context.GestureRecognizers.Add(openChannelTap);

            // The avatar, name and time below all open the source channel, each with its own
            // command binding.
            var sourceAvatar = new AvatarCircle();
            sourceAvatar.SetBinding(AvatarCircle.AvatarNameProperty, "SourceChannelName");
            sourceAvatar.SetBinding(AvatarCircle.ImageCodeProperty, "SourceIconUrl");
            sourceAvatar.SetBinding(AvatarCircle.AvatarColorProperty, "SourceAvatarColor");
            sourceAvatar.SetBinding(AvatarCircle.TapCommandProperty, "OpenSourceChannelCommand");
            var sourceName = CreateNameLabel("SourceChannelName");
            // The source name is shrunk from CreateNameLabel's Small size to Micro to fit the
            // fixed 20-unit rows.
            sourceName.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            // Unlike the quote card, the time here is bound to TimeStamp.
            var sourceTime = CreateTimeLabel("TimeStamp");
            // A new recognizer is created for each label instead of one instance being shared
            // between the two.
            foreach (var label in new[] { sourceName, sourceTime })
            {
                var openSourceChannelTap = new TapGestureRecognizer();
                openSourceChannelTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSourceChannelCommand");
                label.GestureRecognizers.Add(openSourceChannelTap);
            }
            // Two Auto columns keep the avatar and text packed to the left; the two rows are fixed
            // at 20 units, so this block is 40 units tall with the avatar spanning both rows.
            var source = new Grid
            {
                Padding = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = 20 }
                },
                Children =
                {
                    { sourceAvatar, 0, 1, 0, 2 },
                    { sourceName, 1, 0 },
                    { sourceTime, 1, 1 }
                }
            };

            var sourceDescription = new HtmlView { Margin = new Thickness(10, 5) };
            sourceDescription.SetBinding(HtmlView.TextProperty, "SourceDescription");

            // No header row of the sharer's channel here: the Context line stands in for it,
            // followed by the source block, text and the shared action row.
            var cardContent = new StackLayout
            {
                Spacing = 0,
                Children = { context, source, sourceDescription, new HeaderDivider(), createActions(), new FooterDivider() }
            };
            var cellLayout = new StackLayout
            {
                Spacing = (double)FindResource("CardSpacing"),
                Padding = (Thickness)FindResource("CardPadding"),
                Children =
                {
                    new CardView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Content = cardContent
                    }
                }
            };
            return new NonSelectableViewCell { View = cellLayout };
        }

        /// <summary>
        /// The Favorites, Comments and Share buttons at the foot of a card.
        /// </summary>
        private static Grid createActions()
        {
            // Builds the same three-button row as LoadHubTemplate with imperative setters and
            // switch-based helpers, for use by the quote and rehub cards. Each call returns a new
            // Grid, since a view can sit in only one layout.
            var actions = new Grid();
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // CreateActionButton sets the Grid column, so Children.Add places each button in
            // column 0, 1 or 2 of row 0.
            var favoriteButton = CreateActionButton(0);
            favoriteButton.SetBinding(Button.ImageProperty, "FavoriteIconSource");
            favoriteButton.Text = BelralioResources.Favorites;
            favoriteButton.SetBinding(Button.TextColorProperty, "FavoriteColor");
            favoriteButton.FontAttributes = FontAttributes.Bold;
            favoriteButton.BorderWidth = 0;
            favoriteButton.SetBinding(Button.CommandProperty, "ChangeFavoriteStatus");
            // Favorites and Comments clear MinimumHeightRequest; Share keeps its default.
            favoriteButton.MinimumHeightRequest = 0;
            favoriteButton.HeightRequest = GetActionButtonHeight();
            favoriteButton.Font = GetActionButtonFont();
            actions.Children.Add(favoriteButton);

            var commentsButton = CreateActionButton(1);
            commentsButton.Text = BelralioResources.Comments;
            commentsButton.SetBinding(Button.TextColorProperty, "CommentsColor");
            commentsButton.FontAttributes = FontAttributes.Bold;
            commentsButton.BorderWidth = 0;
            commentsButton.SetBinding(Button.CommandProperty, "OpenHubCommand");
            commentsButton.MinimumHeightRequest = 0;
            commentsButton.HeightRequest = GetActionButtonHeight();
            commentsButton.Font = GetActionButtonFont();
            actions.Children.Add(commentsButton);

            var shareButton = CreateActionButton(2);
            shareButton.SetBinding(Button.ImageProperty, "ShareIconSource");
            shareButton.Text = BelralioResources.Share;
            shareButton.SetBinding(Button.TextColorProperty, "ShareColor");
            shareButton.FontAttributes = FontAttributes.Bold;
            shareButton.BorderWidth = 0;
            shareButton.SetBinding(Button.CommandProperty, "ChangeSharedStatus");
            // As in the hub card, Share is only shown when CanPost is true.
            shareButton.SetBinding(VisualElement.IsVisibleProperty, "CanPost");
            shareButton.HeightRequest = GetActionButtonHeight();
            shareButton.Font = GetActionButtonFont();
            actions.Children.Add(shareButton);

            return actions;
        }

        /// <summary>
        /// Bold black single-line label bound to the given path; static because it needs no
        /// resources.
        /// </summary>
        private static Label CreateNameLabel(string path)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Instance method because the DateToString converter is read from this view's resources
        /// through FindResource; if the key were missing the converter would be null and the raw
        /// value shown.
        /// </summary>
        private Label CreateTimeLabel(string path)
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = SubtleTextColor,
                LineBreakMode = LineBreakMode.NoWrap
            };
            label.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter)FindResource("DateToString")));
            return label;
        }

        /// <summary>
        /// Returns a transparent, centred button already assigned to the given Grid column; callers
        /// set text, bindings and size.
        /// </summary>
        private static ExtendedButton CreateActionButton(int column)
        {
            var button = new ExtendedButton
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(button, column);
            return button;
        }

        /// <summary>
        /// Switch-based form of the OnPlatform heights in LoadHubTemplate: Android and UWP 35, iOS
        /// 25.
        /// </summary>
        private static double GetActionButtonHeight()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.UWP:
                    return 35;
                case Device.iOS:
                    return 25;
                default:
                    // On any other platform this returns 0, which callers assign to HeightRequest
                    // as is.
                    return default(double);
            }
        }

        /// <summary>
        /// iOS and UWP use the Small system font and Android Micro, matching the OnPlatform fonts
        /// in LoadHubTemplate; other platforms get default(Font).
        /// </summary>
        private static Font GetActionButtonFont()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                case Device.UWP:
                    return Font.SystemFontOfSize(NamedSize.Small);
                case Device.Android:
                    return Font.SystemFontOfSize(NamedSize.Micro);
                default:
                    return default(Font);
            }
        }

        /// <summary>
        /// Looks a key up in this view's resources, then in the application's, checking for null at
        /// each step, and returns null rather than throwing when neither holds it.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Opens the detail page of the selected hub, then clears the selection.
        /// </summary>
        private void hubListOnItemSelected(object sender, SelectedItemChangedEventArgs arguments)
        {
            var selectedHubViewModel = arguments.SelectedItem as HubViewModel;
            // Clearing SelectedItem below raises this event again with a null item; this check
            // ends that second call.
            if (selectedHubViewModel == null)
                return;

            // The push is queued on the main thread, so the selection is reset first and the same
            // row can be picked again later, because ItemSelected fires only on a change.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new HubPage(selectedHubViewModel));
            });

            SelectedItem = null;
        }

        /// <summary>
        /// Loads older posts when the last item of the list comes on screen, if the binding context
        /// is a TimelineViewModelBase&lt;HubViewModel&gt; and ItemsSource is an IList.
        /// </summary>
        private void onHubOnScreenAppearing(object sender, ItemVisibilityEventArgs itemVisibilityEventArgs)
        {
            var viewModel = BindingContext as TimelineViewModelBase<HubViewModel>;
            if (viewModel == null)
                return;

            var itemsList = ItemsSource as IList;
            if (itemsList == null)
                return;

            // The three conditions short-circuit in order. For example, after a load at t = 0, the
            // last item appearing at t = 2 s is ignored, and at t = 5 s a load starts if
            // HasMoreData is true. The item check uses reference equality against the current last
            // element, so only the final row triggers it.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3 && viewModel.HasMoreData && itemVisibilityEventArgs.Item == itemsList[itemsList.Count - 1])
            {
                // Hack - On attend un refresh en cours s'il y en a un pour éviter les comportement de temps en temps bizarres
                if (viewModel.IsBusy)
                    return;

                // The timestamp is updated only once a load really starts, so a call skipped while
                // IsBusy does not restart the three-second wait.
                _lastDateTimeOnLoading = DateTime.Now;
                // BatchBegin and BatchCommit surround the command so layout changes made while it
                // runs are applied together.
                BatchBegin();

                viewModel.LoadPreviousElementsCommand.Execute(null);

                BatchCommit();

                // Hack - iOS GRR - on lui demande de se recaller sur le ScrollToPosition.End à chaque fois
                // (car d'un seul coup il prend l'item de la fin en ScrollToPosition.MakeVisible sd son dimensionnement primaire sûrement)
                // C'était pas ok en wifi, ça l'était grâce à la 3G 4G
                if (Device.RuntimePlatform == Device.iOS)
                    ScrollTo(itemVisibilityEventArgs.Item, ScrollToPosition.End, false);
            }

        }
    }
}

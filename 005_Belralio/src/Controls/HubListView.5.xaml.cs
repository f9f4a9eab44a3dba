using Xamarin.Forms;
using System;
using Common;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Controls;
using Belralio.Interfaces;
using Belralio.Resources;

namespace Belralio.Controls
{
	public partial class HubListView : ListView
	{
		private static readonly Color SubtleTextColor = Color.FromRgb(145, 153, 161);

		/// <summary>
		/// Builds the template for one feed card. Every binding path is resolved against the item's
		/// binding context, so item types must expose these property names or the values stay
		/// unset.
		/// </summary>
		private ViewCell CreateHubCell()
		{
			var cell = new NonSelectableViewCell();

			var cellLayout = new StackLayout();
			// FindResource returns null when the key is missing, so the unboxing cast throws;
			// "CardSpacing" and "CardPadding" must exist in this list's or the application's
			// resources.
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
			// A tap anywhere in the header row runs the item's OpenChannelCommand, including taps
			// on the avatar and the name.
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
			description.SetBinding(HtmlView.TextProperty, "Description");
			// A tap on the post text and the comments button both run OpenHubCommand.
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
			// The quoted block has no visibility binding, so its frame and divider-spaced layout
			// stay in every card even when the Source properties are empty.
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
			// This binds to OpenSourceChannelCommand, kept apart from the header's command so that
			// a tap on the quoted post opens the source channel.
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
			sourceInfo.Children.Add(CreateTimeLabel("SourceTimeStamp"));
			sourceHeader.Children.Add(sourceInfo);
			sourceContent.Children.Add(sourceHeader);

			var sourceDescription = new HtmlView { Margin = new Thickness(10, 5) };
			sourceDescription.SetBinding(HtmlView.TextProperty, "SourceDescription");
			sourceContent.Children.Add(sourceDescription);

			sourceFrame.Content = sourceContent;
			cardContent.Children.Add(sourceFrame);

			cardContent.Children.Add(new HeaderDivider());

			// Action buttons
			var actions = new Grid();
			// Three equal star columns split the width into thirds. CreateActionButton places each
			// button by column index 0, 1 or 2.
			actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var favoriteButton = CreateActionButton(0);
			favoriteButton.SetBinding(Button.ImageProperty, "FavoriteIconSource");
			favoriteButton.Text = BelralioResources.Favorites;
			favoriteButton.SetBinding(Button.TextColorProperty, "FavoriteColor");
			favoriteButton.FontAttributes = FontAttributes.Bold;
			favoriteButton.BorderWidth = 0;
			favoriteButton.SetBinding(Button.CommandProperty, "ChangeFavoriteStatus");
			// MinimumHeightRequest is cleared so the small platform height can take effect. The
			// share button does not get this line.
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
			// When CanPost is false the share button is hidden. Its third column is still
			// reserved, so the other two buttons do not move.
			shareButton.SetBinding(VisualElement.IsVisibleProperty, "CanPost");
			shareButton.HeightRequest = GetActionButtonHeight();
			shareButton.Font = GetActionButtonFont();
			actions.Children.Add(shareButton);

			cardContent.Children.Add(actions);
			cardContent.Children.Add(new FooterDivider());

			card.Content = cardContent;
			cellLayout.Children.Add(card);
			cell.View = cellLayout;
			return cell;
		}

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

		private Label CreateTimeLabel(string path)
		{
			var label = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
				TextColor = SubtleTextColor,
				LineBreakMode = LineBreakMode.NoWrap
			};
			// The converter is looked up when the cell is created. If "DateToString" is missing,
			// the binding is built with a null converter and shows the raw value.
			label.SetBinding(Label.TextProperty, new Binding(path, converter: (IValueConverter)FindResource("DateToString")));
			return label;
		}

		/// <summary>
		/// Every button is centred in its cell with a transparent background. The caller sets text,
		/// image, command and size.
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
		/// The height is 35 on Android and UWP and 25 on iOS. Any other platform gets 0.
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
					return default(double);
			}
		}

		/// <summary>
		/// Any other platform gets default(Font), which leaves the button's usual font.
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
		/// The list's own resources take precedence over the application's. Returns null when
		/// neither holds the key, so callers that cast to a value type will throw.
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
	}
}

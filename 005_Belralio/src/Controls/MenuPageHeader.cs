/*
 * Builds a menu header that shows the user's round photo and name above a row of feed, chats and
 * profile icons, or the icon row alone. Bindable properties push their new values into private
 * child views through static change callbacks. The constructor creates the children, sets
 * IsVisibleProfileIcon and then lays out the grid once according to that flag. Icon taps are
 * re-raised as FeedTapped, ChatTapped and ProfileTapped: on iOS and Android from the buttons'
 * Clicked events, elsewhere from gesture events on the wrapping stacks, and only while a
 * master-detail menu is presented.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using StackLayout = MR.Gestures.StackLayout;
using TapEventArgs = MR.Gestures.TapEventArgs;
using ImageButton = Common.CoreStandard.Controls.ImageButton;

namespace Belralio.Controls
{
	public class MenuPageHeader : ContentView
	{
		/// <summary>
		/// Defaults to true. Its callback shows or hides only the photo and recomputes the header's
		/// own visibility; the grid shape chosen in gridView stays as it is.
		/// </summary>
		public static readonly BindableProperty IsVisibleProfileIconProperty = BindableProperty.Create(
			propertyName: nameof(IsVisibleProfileIcon),
			returnType: typeof(bool),
			declaringType: typeof(MenuPageHeader),
			defaultValue: true,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: isProfileIconVisibleChanged
			);

		public static readonly BindableProperty IsVisibleBelralioIconsProperty = BindableProperty.Create(
			propertyName: nameof(IsVisibleBelralioIcons),
			returnType: typeof(bool),
			declaringType: typeof(MenuPageHeader),
			defaultValue: true,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: isVisibleBelralioIconsChanged
			);

		/// <summary>
		/// The change callback does not run for this default, and gridView never reads IconUrl, so
		/// _userPhoto.Source is set only after IconUrl is assigned a new non-null value.
		/// </summary>
		public static readonly BindableProperty IconUrlProperty = BindableProperty.Create(
			propertyName: nameof(IconUrl),
			returnType: typeof(string),
			declaringType: typeof(MenuPageHeader),
			defaultValue: "user_photo.png",
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: iconUrlChanged
			);

		public static readonly BindableProperty UserNameBelralioProperty = BindableProperty.Create(
			propertyName: nameof(UserNameBelralio),
			returnType: typeof(string),
			declaringType: typeof(MenuPageHeader),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: userNameBelralioChanged
			);

		/// <summary>
		/// Backs LabelTextColor. gridView reads it once for the name label, and later changes reach
		/// the label through textColorChanged.
		/// </summary>
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
			propertyName: nameof(LabelTextColor),
			returnType: typeof(Color),
			declaringType: typeof(MenuPageHeader),
			defaultValue: Color.White,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: textColorChanged
		);

		/// <summary>
		/// The child views are created once in the constructor and shared by gridView and the
		/// static change callbacks.
		/// </summary>
		readonly Label _userName;
		readonly CachedImage _userPhoto;
		readonly ImageButton _feedIcon;
		readonly ImageButton _chatsIcon;
		readonly ImageButton _profileIcon;

		readonly StackLayout _feedIconStack;
		readonly StackLayout _chatsIconStack;
		readonly StackLayout _profileIconStack;

		public event EventHandler<TapEventArgs> ProfileTapped;
		public event EventHandler<TapEventArgs> ChatTapped;
		public event EventHandler<TapEventArgs> FeedTapped;


		public bool IsVisibleBelralioIcons
		{
			get { return (bool)GetValue(IsVisibleBelralioIconsProperty); }
			set { SetValue(IsVisibleBelralioIconsProperty, value); }
		}

		public bool IsVisibleProfileIcon
		{
			get { return (bool)GetValue(IsVisibleProfileIconProperty); }
			set { SetValue(IsVisibleProfileIconProperty, value); }
		}

		public string IconUrl
		{
			get { return (string)GetValue(IconUrlProperty); }
			set { SetValue(IconUrlProperty, value); }
		}

		public string UserNameBelralio
		{
			get { return (string)GetValue(UserNameBelralioProperty); }
			set { SetValue(UserNameBelralioProperty, value); }
		}

		public Color LabelTextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		/// <summary>
		/// The parameterless form includes the photo-and-name row.
		/// </summary>
		public MenuPageHeader() : this(true)
		{
		}

		public MenuPageHeader(bool isVisibleProfileIcon)
		{
			_userName = new Label
			{
				BackgroundColor = Color.Transparent,
				FontSize = 20,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
			};

			_userPhoto = new CachedImage
			{
				Margin = 0,
				LoadingPlaceholder = "user_photo.png",
				ErrorPlaceholder = "user_photo.png",
				DownsampleToViewSize = true,
				WidthRequest = 64,
				HeightRequest = 64,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			_feedIcon = new ImageButton { Image = "feed_menu.png" };
			_feedIcon.BackgroundColor = Color.Transparent;
			_feedIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
			_feedIcon.WidthRequest = 32;
			_feedIcon.HeightRequest = 32;

			_chatsIcon = new ImageButton { Image = "chat.png" };
			_chatsIcon.BackgroundColor = Color.Transparent;
			_chatsIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
			_chatsIcon.WidthRequest = 32;
			_chatsIcon.HeightRequest = 32;

			_profileIcon = new ImageButton { Image = "profile_menu.png" };
			_profileIcon.BackgroundColor = Color.Transparent;
			_profileIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
			_profileIcon.WidthRequest = 32;
			_profileIcon.HeightRequest = 32;

			_feedIconStack = new StackLayout
			{
				Margin = 0,
				Padding = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			_chatsIconStack = new StackLayout
			{
				Margin = 0,
				Padding = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			_profileIconStack = new StackLayout
			{
				Margin = 0,
				Padding = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			// Must run before gridView, which reads the flag to pick the layout. Passing false
			// fires the change callback, which hides the photo and sets the header's visibility
			// from the icon flag alone.
			IsVisibleProfileIcon = isVisibleProfileIcon;
			gridView();
		}

		void gridView()
		{
			var menuMainLayout = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
			};

			// On phones and tablets the photo shrinks from 64 to 60 units when the profile row is
			// shown.
			if (Device.Idiom != TargetIdiom.Desktop && IsVisibleProfileIcon)
			{
				_userPhoto.WidthRequest = 60;
				_userPhoto.HeightRequest = 60;
			}

			// The change callbacks only fire on later changes, so the current values are copied in
			// here for the first layout.
			_userName.Text = UserNameBelralio;
			_userName.TextColor = LabelTextColor;

			_feedIcon.IsVisible = _chatsIcon.IsVisible = _profileIcon.IsVisible = IsVisibleBelralioIcons;
			menuMainLayout.Padding = new Thickness(10, 10, 0, 0);

			// Row 0 is auto-sized to its content. Three equal star columns hold the icons when
			// there is no profile row.
			menuMainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			menuMainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			menuMainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			menuMainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var firstRow = 0;
			var firstColumn = 0;

			// With the profile row, the grid has rows of auto and 35 units and four star columns.
			// The photo sits at (0,0) spanning both rows, the name spans columns 1 to 3 of row 0,
			// and firstRow and firstColumn move the icons to row 1, columns 1 to 3. Without it,
			// the icons fill columns 0 to 2 of row 0.
			if (IsVisibleProfileIcon)
			{
				menuMainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
				menuMainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

				menuMainLayout.RowSpacing = 2;
				menuMainLayout.Children.Add(_userPhoto, 0, 0);
				menuMainLayout.Children.Add(_userName, 1, 0);
				
				_userPhoto.Transformations.Add(new CircleTransformation());

				Grid.SetRowSpan(_userPhoto, 2);
				_userName.HorizontalTextAlignment = TextAlignment.Center;
				Grid.SetColumnSpan(_userName, 3);

				firstRow = 1;
				firstColumn = 1;
			}

			menuMainLayout.Children.Add(_feedIconStack, firstColumn, firstRow);
			menuMainLayout.Children.Add(_chatsIconStack, 1 + firstColumn, firstRow);
			menuMainLayout.Children.Add(_profileIconStack, 2 + firstColumn, firstRow);

			// On iOS and Android the buttons' Clicked events are used. Other platforms use the
			// stacks' gesture events instead: Tapped for the feed stack and Tapping for the other
			// two.
			if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
			{
				_feedIcon.Clicked += feedIcon_Clicked;
				_chatsIcon.Clicked += chatsIcon_Clicked;
				_profileIcon.Clicked += profileIcon_Clicked;
			}
			else
			{
				// These handlers go through handleTappedCommand, so a tap is forwarded only while
				// the menu is open.
				_feedIconStack.Tapped += (sender, args) => handleTappedCommand(FeedTapped, sender, args);

				_chatsIconStack.Tapping += (sender, args) => handleTappedCommand(ChatTapped, sender, args);

				_profileIconStack.Tapping += (sender, args) => handleTappedCommand(ProfileTapped, sender, args);
			}

			// Each icon goes into its own stack, so the stack's gesture events cover the icon's
			// area.
			_feedIconStack.Children.Add(_feedIcon);
			_chatsIconStack.Children.Add(_chatsIcon);
			_profileIconStack.Children.Add(_profileIcon);

			Content = menuMainLayout;
		}

		/// <summary>
		/// Raises FeedTapped with a new, empty TapEventArgs if anyone is subscribed. Unlike
		/// handleTappedCommand, it does not check whether the menu is presented.
		/// </summary>
		void feedIcon_Clicked(object sender, EventArgs e)
		{
			if (FeedTapped != null)
				FeedTapped(sender, new TapEventArgs());
		}

		void chatsIcon_Clicked(object sender, EventArgs e)
		{
			if (ChatTapped != null)
				ChatTapped(sender, new TapEventArgs());
		}

		void profileIcon_Clicked(object sender, EventArgs e)
		{
			if (ProfileTapped != null)
				ProfileTapped(sender, new TapEventArgs());
		}

		/// <summary>
		/// A null or non-string value is ignored, so clearing IconUrl leaves the previous image in
		/// place.
		/// </summary>
		static void iconUrlChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var headerView = bindable as MenuPageHeader;
			if (headerView == null) return;

			var url = newvalue as string;
			if (url != null)
			{
				headerView._userPhoto.Source = url;
			}
		}

		/// <summary>
		/// Toggles all three icons together. The header itself is hidden only when both flags are
		/// false; for example, icons false and profile true keeps it visible.
		/// </summary>
		static void isVisibleBelralioIconsChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var headerView = bindable as MenuPageHeader;

			if (headerView == null) return;

			if (newvalue is bool)
			{
				var value = (bool)newvalue;
				headerView._feedIcon.IsVisible = headerView._chatsIcon.IsVisible = headerView._profileIcon.IsVisible = value;
				headerView.IsVisible = headerView.IsVisibleBelralioIcons || headerView.IsVisibleProfileIcon;
			}
		}

		/// <summary>
		/// Only the photo is toggled; the name label keeps its own visibility.
		/// </summary>
		static void isProfileIconVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var headerView = bindable as MenuPageHeader;
			if (headerView == null) return;

			if (newvalue is bool)
			{
				var value = (bool)newvalue;
				headerView._userPhoto.IsVisible = value;
				headerView.IsVisible = headerView.IsVisibleBelralioIcons || headerView.IsVisibleProfileIcon;
			}
		}

		/// <summary>
		/// Null values are skipped, so the label keeps its last non-null text.
		/// </summary>
		static void userNameBelralioChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var headerView = bindable as MenuPageHeader;
			if (headerView == null) return;

			var userNameBelralio = newvalue as string;
			if (userNameBelralio != null)
			{
				headerView._userName.Text = userNameBelralio;
			}
		}

		/// <summary>
		/// Non-Color values are ignored.
		/// </summary>
		static void textColorChanged(BindableObject bindable, object oldvalue, object newvalue)
		{
			var headerView = bindable as MenuPageHeader;
			if (headerView == null) return;

			if (newvalue is Color)
			{
				var color = (Color)newvalue;
				headerView._userName.TextColor = color;
			}
		}

		/// <summary>
		/// Forwards the tap only when the application's main page is a MasterDetailPage whose menu
		/// is presented and the event has subscribers. Otherwise the tap is dropped silently.
		/// </summary>
		void handleTappedCommand(EventHandler<TapEventArgs> tappedCommand, object sender, TapEventArgs e)
		{
			var mainPage = ApplicationBase.Current.MainPage as MasterDetailPage;

			if (mainPage != null && mainPage.IsPresented && tappedCommand != null)
			{
				tappedCommand(sender, e);
			}
		}
	}

	/// <summary>
	/// Passes false to the base constructor, so the layout has no photo or name and only the icon
	/// row.
	/// </summary>
	public class MenuPageHeaderWithoutUserInfo : MenuPageHeader
	{
		public MenuPageHeaderWithoutUserInfo() : base(false)
		{
		}
	}
}

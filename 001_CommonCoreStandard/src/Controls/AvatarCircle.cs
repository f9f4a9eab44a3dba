/*
 * Draws a round avatar from a Frame whose corner radius is half its size. The Frame holds a grid
 * with an initials label and, laid over it, a photo. Every bindable property except TapCommand
 * calls update on change, which recomputes size, colour, initials and photo together. A tap
 * gesture on the control is bound to the control's own TapCommand.
 */
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Round avatar: the photo at ImageCode, or the initials of AvatarName on AvatarColor.
	/// </summary>
	public class AvatarCircle : ContentView
	{
		/// <summary>
		/// The create helper gives each of these properties a change callback that runs update.
		/// </summary>
		public static readonly BindableProperty AvatarNameProperty = create(nameof(AvatarName), typeof(string), null);
		public static readonly BindableProperty ImageCodeProperty = create(nameof(ImageCode), typeof(string), null);
		public static readonly BindableProperty AvatarColorProperty = create(nameof(AvatarColor), typeof(string), null);
		public static readonly BindableProperty AvatarSizeProperty = create(nameof(AvatarSize), typeof(double), 40d);
		/// <summary>
		/// Created without a change callback, so setting it does not run update; the tap recognizer
		/// follows it through its binding.
		/// </summary>
		public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(AvatarCircle));

		readonly Frame _circle;
		readonly Label _initials = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, TextColor = Color.White };
		readonly Image _photo = new Image { Aspect = Aspect.AspectFill, IsVisible = false };

		public AvatarCircle()
		{
			_circle = new Frame
			{
				Padding = 0,
				HasShadow = false,
				IsClippedToBounds = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Content = new Grid { Children = { _initials, _photo } }
			};
			var tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(TapCommand), source: this));
			GestureRecognizers.Add(tap);
			Content = _circle;
			// Called once here because change callbacks do not run for default values; an
			// untouched avatar still gets size 40 and a gray circle.
			update();
		}

		public string AvatarName
		{
			get => (string)GetValue(AvatarNameProperty);
			set => SetValue(AvatarNameProperty, value);
		}

		public string ImageCode
		{
			get => (string)GetValue(ImageCodeProperty);
			set => SetValue(ImageCodeProperty, value);
		}

		public string AvatarColor
		{
			get => (string)GetValue(AvatarColorProperty);
			set => SetValue(AvatarColorProperty, value);
		}

		public double AvatarSize
		{
			get => (double)GetValue(AvatarSizeProperty);
			set => SetValue(AvatarSizeProperty, value);
		}

		public ICommand TapCommand
		{
			get => (ICommand)GetValue(TapCommandProperty);
			set => SetValue(TapCommandProperty, value);
		}

		static BindableProperty create(string name, System.Type type, object defaultValue) =>
			BindableProperty.Create(name, type, typeof(AvatarCircle), defaultValue, propertyChanged: (bindable, oldValue, newValue) => ((AvatarCircle)bindable).update());

		void update()
		{
			_circle.WidthRequest = _circle.HeightRequest = AvatarSize;
			// Example: AvatarSize 40 gives a 40 by 40 frame, corner radius 20 and a font size of
			// 16.
			_circle.CornerRadius = (float)(AvatarSize / 2);
			// A null or empty AvatarColor means gray; any other value must be a hex string that
			// Color.FromHex accepts.
			_circle.BackgroundColor = string.IsNullOrEmpty(AvatarColor) ? Color.Gray : Color.FromHex(AvatarColor);
			_initials.FontSize = AvatarSize / 2.5;
			// Takes the first letter or digit of each space-separated word, skips words that have
			// none, keeps two and uppercases them. Example: "blue  sky team" gives "BS"; the empty
			// word from the double space yields the default char and is filtered out.
			_initials.Text = string.Concat((AvatarName ?? string.Empty).Split(' ')
				.Select(word => word.FirstOrDefault(char.IsLetterOrDigit)).Where(letter => letter != default(char)).Take(2)).ToUpper();
			_photo.IsVisible = !string.IsNullOrEmpty(ImageCode);
			// The string converts implicitly to an ImageSource. The photo sits above the initials
			// in the grid, so it hides them while it is visible.
			_photo.Source = _photo.IsVisible ? (ImageSource)ImageCode : null;
		}
	}
}

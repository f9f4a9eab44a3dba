/*
 * Shows a white, centred label inside a rounded Frame. Each bindable property's change callback
 * writes straight to the label or the frame, so no other update step is needed.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Counter in a coloured bubble.
	/// </summary>
	public class BadgeView : ContentView
	{
		/// <summary>
		/// Change callbacks run only when a value is set, not for the default, so the initial state
		/// has to match the defaults by hand.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(BadgeView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable)._label.Text = (string)newValue);

		public static readonly BindableProperty BadgeColorProperty = BindableProperty.Create(nameof(BadgeColor), typeof(Color), typeof(BadgeView), Color.Red,
			propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable)._bubble.BackgroundColor = (Color)newValue);

		/// <summary>
		/// The 12 default matches the label's own starting FontSize, because this callback does not
		/// run until a value is set.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeView), 12d,
			propertyChanged: (bindable, oldValue, newValue) => ((BadgeView)bindable)._label.FontSize = (double)newValue);

		readonly Label _label = new Label { TextColor = Color.White, FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
		readonly Frame _bubble;

		public BadgeView()
		{
			// Reads BadgeColor here to seed the frame with the red default, which its callback
			// would never apply.
			Content = _bubble = new Frame { Padding = new Thickness(6, 2), CornerRadius = 10, HasShadow = false, BackgroundColor = BadgeColor, Content = _label };
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		public Color BadgeColor
		{
			get => (Color)GetValue(BadgeColorProperty);
			set => SetValue(BadgeColorProperty, value);
		}

		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}
	}
}

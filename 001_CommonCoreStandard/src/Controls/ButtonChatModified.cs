/*
 * Stacks a centred title above a 2-unit accent line. Change callbacks copy Title into the label
 * and IsSelected into the line's visibility.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Tab header: Title over a line shown while IsSelected.
	/// </summary>
	public class ButtonChatModified : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ButtonChatModified), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ButtonChatModified)bindable)._title.Text = (string)newValue);

		public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(ButtonChatModified), false,
			propertyChanged: (bindable, oldValue, newValue) => ((ButtonChatModified)bindable)._line.IsVisible = (bool)newValue);

		readonly Label _title = new Label { HorizontalTextAlignment = TextAlignment.Center };
		/// <summary>
		/// Starts hidden to match the IsSelected default of false, since the callback does not run
		/// for defaults.
		/// </summary>
		readonly BoxView _line = new BoxView { HeightRequest = 2, Color = Color.Accent, IsVisible = false };

		public ButtonChatModified()
		{
			Content = new StackLayout { Spacing = 2, Children = { _title, _line } };
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public bool IsSelected
		{
			get => (bool)GetValue(IsSelectedProperty);
			set => SetValue(IsSelectedProperty, value);
		}
	}
}

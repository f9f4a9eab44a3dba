/*
 * Puts a spinner above a caption. The IsRunning callback sets both the control's visibility and
 * the spinner's running state, so the control is hidden whenever it is idle.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Spinner with a caption, shown only while IsRunning.
	/// </summary>
	public class ExtendedActivityIndicator : ContentView
	{
		public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ExtendedActivityIndicator), false,
			propertyChanged: (bindable, oldValue, newValue) =>
			{
				var indicator = (ExtendedActivityIndicator)bindable;
				// One chained assignment keeps visibility and spinning in step.
				indicator.IsVisible = indicator._spinner.IsRunning = (bool)newValue;
			});

		public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(ExtendedActivityIndicator), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ExtendedActivityIndicator)bindable)._label.Text = (string)newValue);

		readonly ActivityIndicator _spinner = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center };
		readonly Label _label = new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };

		public ExtendedActivityIndicator()
		{
			// Hidden at start because the callback does not run for the default value false.
			IsVisible = false;
			Content = new StackLayout { Children = { _spinner, _label } };
		}

		public bool IsRunning
		{
			get => (bool)GetValue(IsRunningProperty);
			set => SetValue(IsRunningProperty, value);
		}

		public string LoadingText
		{
			get => (string)GetValue(LoadingTextProperty);
			set => SetValue(LoadingTextProperty, value);
		}
	}
}

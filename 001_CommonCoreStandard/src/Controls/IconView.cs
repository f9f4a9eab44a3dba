/*
 * Displays an image file as the view's whole content, through one aspect-fit Image. Setting Source
 * loads that file into the image, and a null or empty Source clears the image. Foreground is a
 * bindable colour whose default is Color.Default.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Icon from an image file; Foreground is its tint colour.
	/// </summary>
	public class IconView : ContentView
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(IconView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((IconView)bindable)._image.Source = string.IsNullOrEmpty((string)newValue) ? null : ImageSource.FromFile((string)newValue));

		public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), Color.Default);

		readonly Image _image = new Image { Aspect = Aspect.AspectFit };

		public IconView()
		{
			Content = _image;
		}

		public string Source
		{
			get => (string)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public Color Foreground
		{
			get => (Color)GetValue(ForegroundProperty);
			set => SetValue(ForegroundProperty, value);
		}
	}
}

/*
 * Shows only the file name taken from Uri, in a centred label made in the constructor.
 */
using System.IO;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// View of the local PDF file at Uri.
	/// </summary>
	public class PdfView : ContentView
	{
		public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((Label)((PdfView)bindable).Content).Text = Path.GetFileName((string)newValue));

		public PdfView()
		{
			Content = new Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
		}

		public string Uri
		{
			get => (string)GetValue(UriProperty);
			set => SetValue(UriProperty, value);
		}
	}
}

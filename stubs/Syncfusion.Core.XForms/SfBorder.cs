// Stand-in for Syncfusion SfBorder (Syncfusion.Core.XForms): a content view with border settings.
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
	public class SfBorder : ContentView
	{
		public static readonly BindableProperty BorderColorProperty = Bindable.Create<SfBorder, Color>(nameof(BorderColor), Color.Default);

		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
		public double BorderWidth { get; set; }
		public double CornerRadius { get; set; }
	}
}

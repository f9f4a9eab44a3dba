using Xamarin.Forms;

namespace Common.CoreStandard.Controls.Buttons
{
	/// <summary>
	/// Round button floating in the bottom right corner over the page content.
	/// </summary>
	public class CustomFloatingButton : Button
	{
		public CustomFloatingButton()
		{
			WidthRequest = HeightRequest = 56;
			CornerRadius = 28;
			HorizontalOptions = LayoutOptions.End;
			VerticalOptions = LayoutOptions.End;
		}
	}
}

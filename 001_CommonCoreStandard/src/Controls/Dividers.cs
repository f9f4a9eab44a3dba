using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Thin line between the parts of a card.
	/// </summary>
	public class HeaderDivider : BoxView
	{
		public HeaderDivider()
		{
			HeightRequest = 1;
			Color = Color.FromHex("#E9E9E9");
			HorizontalOptions = LayoutOptions.FillAndExpand;
		}
	}

	public class FooterDivider : HeaderDivider
	{
	}
}

using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// White card with rounded corners and a shadow.
	/// </summary>
	public class CardView : Frame
	{
		public CardView()
		{
			Padding = 0;
			Margin = new Thickness(5);
			CornerRadius = 4;
			HasShadow = true;
			BackgroundColor = Color.White;
		}
	}
}

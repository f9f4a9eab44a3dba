using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Main action button of the sign-in and signing pages.
	/// </summary>
	public class CustomButton : Button
	{
	}
}

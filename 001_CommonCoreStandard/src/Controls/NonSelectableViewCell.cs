using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Cell that is not highlighted when tapped.
	/// </summary>
	public class NonSelectableViewCell : ViewCell
	{
	}
}

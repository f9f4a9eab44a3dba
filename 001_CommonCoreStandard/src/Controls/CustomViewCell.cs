using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Row cell of the generated item and process lists.
	/// </summary>
	public class CustomViewCell : ViewCell
	{
	}
}

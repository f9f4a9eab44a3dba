using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Button with image and text, used across the apps' pages and generated rows.
	/// </summary>
	public class ExtendedButton : Button
	{
	}
}

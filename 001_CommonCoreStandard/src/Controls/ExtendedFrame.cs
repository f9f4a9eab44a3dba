using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Frame of the comment cells and filter panels.
	/// </summary>
	public class ExtendedFrame : Frame
	{
	}
}

using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Button showing an image; ImageAspect tells how the image fills the button.
	/// </summary>
	public class ImageButton : Button
	{
		public Aspect ImageAspect { get; set; } = Aspect.AspectFit;
	}
}

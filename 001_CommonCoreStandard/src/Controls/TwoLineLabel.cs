using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Label cut to two lines.
	/// </summary>
	public class TwoLineLabel : Label
	{
		public TwoLineLabel()
		{
			MaxLines = 2;
			LineBreakMode = LineBreakMode.TailTruncation;
		}
	}
}

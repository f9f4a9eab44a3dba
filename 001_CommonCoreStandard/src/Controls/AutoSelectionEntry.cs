using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Entry that selects all its text when it gets focus, so typing replaces the old search.
	/// </summary>
	public class AutoSelectionEntry : Entry
	{
		public AutoSelectionEntry()
		{
			Focused += (sender, args) =>
			{
				CursorPosition = 0;
				SelectionLength = Text?.Length ?? 0;
			};
		}
	}
}

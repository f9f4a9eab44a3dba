using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// List view of the chat pages; the page scrolls it to new messages itself.
	/// </summary>
	public class NoScrollableListView : ListView
	{
	}
}

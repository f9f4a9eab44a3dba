using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace SmartManager.View
{
	/// <summary>
	/// Selects every tapped row, also in a list whose own selection is off (the menu), so that its SelectionChanged
	/// reports each tap.
	/// </summary>
	public class SelectionControllerExt : SelectionController
	{
		public SelectionControllerExt(SfListView listView, Color selectionColor) : base(listView)
		{
		}

		public override void HandleTap(object itemData)
		{
			ListView.SelectedItem = itemData;
		}
	}
}

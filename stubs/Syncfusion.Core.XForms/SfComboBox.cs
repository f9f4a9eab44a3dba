// Stand-in for Syncfusion SfComboBox (Syncfusion.Core.XForms): keeps its data source and selection.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
	public enum MultiSelectMode { None, Default, Token }

	public class SfComboBox : View
	{
		object _selectedItem;

		public IEnumerable DataSource { get; set; }
		public string DisplayMemberPath { get; set; }
		public string IndicatorText { get; set; }
		public Color TextColor { get; set; }
		public double DropDownItemHeight { get; set; }
		public MultiSelectMode MultiSelectMode { get; set; }
		public bool IsSelectedItemsVisibleInDropDown { get; set; }

		/// <summary>With multi-selection on, a set of items is held as an ObservableCollection&lt;object&gt;.</summary>
		public object SelectedItem
		{
			get => _selectedItem;
			set => _selectedItem = MultiSelectMode == MultiSelectMode.None || !(value is IEnumerable items) || value is ObservableCollection<object>
				? value
				: new ObservableCollection<object>(items.Cast<object>());
		}
	}
}

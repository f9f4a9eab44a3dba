// Stand-in for Syncfusion SfListView (Syncfusion.SfListView.XForms): realises header, group headers and rows from its templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
	using DataSourceType = Syncfusion.DataSource.DataSource;

	public enum SelectionMode { None, Single, Multiple }
	public enum AutoFitMode { None, Height, DynamicHeight }
	public enum Orientation { Vertical, Horizontal }
	public enum DragStartMode { None, OnHold }
	public enum ItemType { Header, GroupHeader, Record }

	public class ItemTappedEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }
		public ItemType ItemType { get; internal set; }
	}

	/// <summary>
	/// These arguments carry no added or removed items, unlike Syncfusion's selection-changed
	/// arguments.
	/// </summary>
	public class ItemSelectionChangedEventArgs : EventArgs { }

	public class SwipeStartedEventArgs : EventArgs
	{
		public object ItemData { get; internal set; }
		public bool Cancel { get; set; }
	}

	public class GroupExpandCollapseChangedEventArgs : EventArgs
	{
		public IList<GroupResult> Groups { get; internal set; }
	}

	/// <summary>One realised entry of the list: the header, a group header or a record row.</summary>
	public class ListViewItem : ContentView
	{
		public ItemType ItemType { get; internal set; }
		public object ItemData { get; internal set; }

		/// <summary>The right swipe template's view while the row is swiped, else null.</summary>
		public View SwipeView { get; internal set; }
	}

	public class HeaderItem : ListViewItem { }

	public class SelectionController
	{
		public SelectionController(SfListView listView)
		{
			ListView = listView;
		}

		protected SfListView ListView { get; }

		/// <summary>Runs for every tapped record; selects it unless the list's SelectionMode is None.</summary>
		public virtual void HandleTap(object itemData)
		{
			if (ListView.SelectionMode != SelectionMode.None)
				ListView.SelectedItem = itemData;
		}
	}

	public class SfListView : Layout<View>
	{
		public static readonly BindableProperty ItemsSourceProperty = Create<IEnumerable>(nameof(ItemsSource), null, (l, v) => l.DataSource.Source = v);
		public static readonly BindableProperty ItemTemplateProperty = Create<DataTemplate>(nameof(ItemTemplate), null, (l, v) => l.Refresh());
		/// <summary>
		/// Multiple is handled like Single here: the tap controller only sets SelectedItem, and
		/// there is no SelectedItems list as in Syncfusion.
		/// </summary>
		public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), SelectionMode.Single);
		public static readonly BindableProperty AutoFitModeProperty = Create(nameof(AutoFitMode), AutoFitMode.None);
		public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), Orientation.Vertical);
		public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), 40d);

		readonly HashSet<object> _collapsed = new HashSet<object>();
		DataSourceType _dataSource;
		DataTemplate _headerTemplate, _groupHeaderTemplate;
		HeaderItem _header;
		object _selectedItem;
		SelectionController _selectionController;

		public SfListView()
		{
			DataSource = new DataSourceType();
		}

		public event EventHandler<ItemTappedEventArgs> ItemTapped;
		public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
		public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
		public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupExpanded;
		public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupCollapsed;

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
		public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
		public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
		public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
		public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
		public double ItemSpacing { get; set; }
		public double HeaderSize { get; set; } = 40d;
		/// <summary>
		/// IsStickyHeader, IsScrollBarVisible, FocusBorderThickness, DragStartMode and
		/// SelectionBackgroundColor are stored but never read, so there is no sticky header, drag
		/// reordering or selection highlight as in Syncfusion.
		/// </summary>
		public bool IsStickyHeader { get; set; }
		public bool IsScrollBarVisible { get; set; } = true;
		public Thickness FocusBorderThickness { get; set; }
		public bool AllowGroupExpandCollapse { get; set; }
		public bool AllowSwiping { get; set; }
		public DragStartMode DragStartMode { get; set; }
		public Color SelectionBackgroundColor { get; set; }
		public DataTemplate RightSwipeTemplate { get; set; }

		public DataTemplate HeaderTemplate
		{
			get => _headerTemplate;
			set
			{
				// The header is realised once and never leaves the list on row refreshes, so its views keep their state and bindings.
				if (_header != null)
					Children.Remove(_header);
				_headerTemplate = value;
				_header = value == null ? null : new HeaderItem { ItemType = ItemType.Header, Content = Realise(value, null) };
				Refresh();
			}
		}

		public DataTemplate GroupHeaderTemplate
		{
			get => _groupHeaderTemplate;
			set { _groupHeaderTemplate = value; Refresh(); }
		}

		public DataSourceType DataSource
		{
			get => _dataSource;
			set
			{
				if (_dataSource != null)
					_dataSource.PropertyChanged -= OnDisplayItemsChanged;
				_dataSource = value ?? new DataSourceType();
				_dataSource.PropertyChanged += OnDisplayItemsChanged;
				_dataSource.Source = ItemsSource;
			}
		}

		public SelectionController SelectionController
		{
			get => _selectionController ?? (_selectionController = new SelectionController(this));
			set => _selectionController = value;
		}

		public object SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (Equals(_selectedItem, value))
					return;
				_selectedItem = value;
				SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
			}
		}

		/// <summary>Taps a realised entry as a finger would: a record (then selection follows) or a GroupResult.</summary>
		public void TapItem(object itemData)
		{
			var group = itemData as GroupResult;
			ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = itemData, ItemType = group == null ? ItemType.Record : ItemType.GroupHeader });
			if (group == null)
				SelectionController.HandleTap(itemData);
			else if (AllowGroupExpandCollapse)
				ToggleGroup(group, !_collapsed.Contains(group.Key));
		}

		/// <summary>Swipes a realised record as a finger would: SwipeStarted, then, unless a handler cancels it, the right swipe template
		/// shows on that row (on one row at a time). False when the row does not swipe.</summary>
		public bool SwipeItem(object itemData)
		{
			var row = Children.OfType<ListViewItem>().FirstOrDefault(i => i.ItemType == ItemType.Record && Equals(i.ItemData, itemData));
			var args = new SwipeStartedEventArgs { ItemData = itemData };
			if (row == null || !AllowSwiping || RightSwipeTemplate == null)
				return false;
			SwipeStarted?.Invoke(this, args);
			if (args.Cancel)
				return false;
			foreach (var item in Children.OfType<ListViewItem>())
				item.SwipeView = null;
			row.SwipeView = Realise(RightSwipeTemplate, itemData);
			row.SwipeView.BindingContext = itemData;
			return true;
		}

		public void CollapseGroup(GroupResult group) => ToggleGroup(group, true);

		void ToggleGroup(GroupResult group, bool collapse)
		{
			if (collapse ? !_collapsed.Add(group.Key) : !_collapsed.Remove(group.Key))
				return;
			Refresh();
			(collapse ? GroupCollapsed : GroupExpanded)?.Invoke(this, new GroupExpandCollapseChangedEventArgs { Groups = new List<GroupResult> { group } });
		}

		void OnDisplayItemsChanged(object sender, PropertyChangedEventArgs e) => Refresh();

		void Refresh()
		{
			if (_dataSource == null)
				return;
			for (var i = Children.Count - 1; i >= 0; i--)
				if (Children[i] != _header)
					Children.RemoveAt(i);
			if (_header != null && Children.Count == 0)
				Children.Add(_header);
			if (_dataSource.Groups.Count == 0)
			{
				foreach (var item in _dataSource.DisplayItems)
					AddRow(ItemType.Record, item, ItemTemplate);
				return;
			}
			foreach (var group in _dataSource.Groups)
			{
				AddRow(ItemType.GroupHeader, group, GroupHeaderTemplate);
				if (!_collapsed.Contains(group.Key))
					foreach (var item in group.Items)
						AddRow(ItemType.Record, item, ItemTemplate);
			}
		}

		void AddRow(ItemType type, object data, DataTemplate template) =>
			Children.Add(new ListViewItem { ItemType = type, ItemData = data, BindingContext = data, Content = Realise(template, data) });

		View Realise(DataTemplate template, object item)
		{
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, this);
			var content = template?.CreateContent();
			return content is ViewCell cell ? cell.View : content as View;
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in Children)
			{
				if (Orientation == Orientation.Horizontal)
				{
					LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, ItemSize, height));
					x += ItemSize + ItemSpacing;
					continue;
				}
				var size = child is HeaderItem ? HeaderSize : AutoFitMode == AutoFitMode.None ? ItemSize : child.Measure(width, double.PositiveInfinity).Request.Height;
				LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width, size));
				y += size + ItemSpacing;
			}
		}

		static BindableProperty Create<T>(string name, T value, Action<SfListView, T> changed = null) =>
			BindableProperty.Create(name, typeof(T), typeof(SfListView), value,
				propertyChanged: changed == null ? null : (BindableProperty.BindingPropertyChangedDelegate)((b, o, n) => changed((SfListView)b, (T)n)));
	}
}

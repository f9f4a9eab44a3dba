// Stand-in for Syncfusion DataSource (Syncfusion.DataSource.Portable): filters, sorts and groups a source collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
	public enum ListSortDirection { Ascending, Descending }

	public class SortDescriptor
	{
		public string PropertyName { get; set; }
		public ListSortDirection Direction { get; set; }
	}

	public class GroupDescriptor
	{
		public string PropertyName { get; set; }
	}

	public class DataSource : INotifyPropertyChanged
	{
		IEnumerable _source;

		public DataSource()
		{
			SortDescriptors.CollectionChanged += (s, e) => Refresh();
			GroupDescriptors.CollectionChanged += (s, e) => Refresh();
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
		public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
		public Predicate<object> Filter { get; set; }
		public IList<object> DisplayItems { get; private set; } = new List<object>();
		public IList<GroupResult> Groups { get; private set; } = new List<GroupResult>();

		public IEnumerable Source
		{
			get => _source;
			set
			{
				if (_source is INotifyCollectionChanged old)
					old.CollectionChanged -= OnSourceChanged;
				_source = value;
				if (_source is INotifyCollectionChanged now)
					now.CollectionChanged += OnSourceChanged;
				Refresh();
			}
		}

		public void RefreshFilter() => Refresh();

		void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

		static object ValueOf(object item, string name) => item?.GetType().GetProperty(name)?.GetValue(item);

		void Refresh()
		{
			var items = (_source?.Cast<object>() ?? Enumerable.Empty<object>()).Where(i => Filter == null || Filter(i));
			IOrderedEnumerable<object> sorted = null;
			foreach (var d in SortDescriptors)
			{
				Func<object, object> key = i => ValueOf(i, d.PropertyName);
				var down = d.Direction == ListSortDirection.Descending;
				sorted = sorted == null
					? (down ? items.OrderByDescending(key) : items.OrderBy(key))
					: (down ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
			}
			DisplayItems = (sorted ?? items).ToList();
			// Groups keep the order in which their keys first appear in the sorted items.
			var group = GroupDescriptors.FirstOrDefault();
			// Only the first group descriptor is used here; Syncfusion's DataSource nests a level
			// of groups for each descriptor.
			Groups = group == null
				? new List<GroupResult>()
				: DisplayItems.GroupBy(i => ValueOf(i, group.PropertyName)).Select(g => new GroupResult(g.Key, g.ToList())).ToList();
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
		}
	}
}

namespace Syncfusion.DataSource.Extensions
{
	public class GroupResult
	{
		internal GroupResult(object key, IList<object> items)
		{
			Key = key;
			Items = items;
		}

		public object Key { get; }
		public IList<object> Items { get; }
	}

	public static class DataSourceExtensions
	{
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
	}
}

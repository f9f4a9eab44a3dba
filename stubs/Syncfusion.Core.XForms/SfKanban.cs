// Stand-in for Syncfusion SfKanban (Syncfusion.Core.XForms): realises the cards of each column from ItemsSource by ColumnMappingPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfKanban.XForms
{
	public static class KanbanResourceManager
	{
		public static ResourceManager Manager { get; set; }
	}

	public class KanbanColumn : ContentView
	{
		public string Title { get; set; }
		public List<object> Categories { get; set; } = new List<object>();
	}

	public class KanbanTappedEventArgs : EventArgs
	{
		public object Data { get; internal set; }
	}

	public class KanbanDragEndEventArgs : EventArgs
	{
		public object Data { get; internal set; }
		public KanbanColumn TargetColumn { get; internal set; }
		public object TargetCategory { get; internal set; }
		public bool Cancel { get; set; }
	}

	public class SfKanban : ContentView
	{
		public static readonly BindableProperty ItemsSourceProperty = Bindable.Create<SfKanban, IEnumerable>(nameof(ItemsSource), changed: k => k.Realise());

		readonly StackLayout _board = new StackLayout { Orientation = StackOrientation.Horizontal };
		readonly List<INotifyPropertyChanged> _observedItems = new List<INotifyPropertyChanged>();
		INotifyCollectionChanged _observed;

		public SfKanban()
		{
			Content = _board;
			Columns.CollectionChanged += (s, e) => Realise();
		}

		public event EventHandler<KanbanDragEndEventArgs> DragEnd;
		public event EventHandler<KanbanTappedEventArgs> ItemTapped;

		public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
		public ObservableCollection<KanbanColumn> Columns { get; } = new ObservableCollection<KanbanColumn>();
		/// <summary>
		/// AutoGenerateColumns is stored but never read here, so no columns are created from the
		/// items' categories; Syncfusion's SfKanban builds the columns from the ColumnMappingPath
		/// values when it is true.
		/// </summary>
		public bool AutoGenerateColumns { get; set; } = true;
		public string ColumnMappingPath { get; set; }
		public DataTemplate CardTemplate { get; set; }

		public void TapItem(object data) => ItemTapped?.Invoke(this, new KanbanTappedEventArgs { Data = data });

		/// <summary>Drops a card on a column; unless a DragEnd handler cancels, the card takes the column's first category.</summary>
		public void MoveItem(object data, KanbanColumn targetColumn)
		{
			var args = new KanbanDragEndEventArgs { Data = data, TargetColumn = targetColumn, TargetCategory = targetColumn?.Categories.FirstOrDefault() };
			DragEnd?.Invoke(this, args);
			if (args.Cancel)
				return;
			data.GetType().GetProperty(ColumnMappingPath)?.SetValue(data, args.TargetCategory);
			Realise();
		}

		object CategoryOf(object item) => string.IsNullOrEmpty(ColumnMappingPath) ? null : item?.GetType().GetProperty(ColumnMappingPath)?.GetValue(item);

		void Realise()
		{
			if (_observed != ItemsSource)
			{
				if (_observed != null)
					_observed.CollectionChanged -= OnItemsChanged;
				_observed = ItemsSource as INotifyCollectionChanged;
				if (_observed != null)
					_observed.CollectionChanged += OnItemsChanged;
			}
			_observedItems.ForEach(i => i.PropertyChanged -= OnItemChanged);
			_observedItems.Clear();
			var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
			_observedItems.AddRange(items.OfType<INotifyPropertyChanged>());
			_observedItems.ForEach(i => i.PropertyChanged += OnItemChanged);
			_board.Children.Clear();
			foreach (var column in Columns)
			{
				// Each column is a plain stack of a title label and its cards, with no drag
				// gestures; cards move between columns only through MoveItem.
				var cards = new StackLayout { Children = { new Label { Text = column.Title } } };
				foreach (var item in items.Where(i => column.Categories.Contains(CategoryOf(i))))
				{
					var template = CardTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : CardTemplate;
					if (template?.CreateContent() is View card)
					{
						card.BindingContext = item;
						cards.Children.Add(card);
					}
				}
				column.Content = cards;
				_board.Children.Add(column);
			}
		}

		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Realise();

		void OnItemChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == ColumnMappingPath)
				Realise();
		}
	}
}

/*
 * Builds a stack of views from a collection and a template, and rebuilds the whole stack on every
 * change. Setting ItemsSource moves the collection-change subscription from the old collection to
 * the new one and refills. A change of ItemTemplate, or any change inside the collection, also
 * refills.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Stack layout with one child per item of ItemsSource, made from ItemTemplate; follows changes of the collection.
	/// </summary>
	public class NonScrollableListView : StackLayout
	{
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(NonScrollableListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((NonScrollableListView)bindable).itemsSourceChanged(oldValue, newValue));

		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(NonScrollableListView), null,
			propertyChanged: (bindable, oldValue, newValue) => ((NonScrollableListView)bindable).fill());

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate
		{
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		void itemsSourceChanged(object oldValue, object newValue)
		{
			// Unsubscribing keeps a replaced collection from refilling this layout. Only
			// collections that raise change events are followed at all.
			if (oldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= onCollectionChanged;
			if (newValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += onCollectionChanged;
			fill();
		}

		void onCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => fill();

		void fill()
		{
			// Children are cleared before the null check, so a null ItemsSource or ItemTemplate
			// leaves the layout empty.
			Children.Clear();
			if (ItemsSource == null || ItemTemplate == null)
				return;
			foreach (var item in ItemsSource)
			{
				// A DataTemplateSelector picks a template for each item. Content that is neither a
				// View nor a ViewCell holding a View is skipped, so that item gets no child.
				var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
				var content = template.CreateContent();
				var view = content as Xamarin.Forms.View ?? (content as ViewCell)?.View;
				if (view == null)
					continue;
				// Each created view is bound to its own item, so the template's bindings resolve
				// against that item.
				view.BindingContext = item;
				Children.Add(view);
			}
		}
	}
}

// Stand-in for Syncfusion SfTabView and SfTabItem (Syncfusion.Core.XForms): a header button per item and the selected item's content.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
	public class SelectionChangedEventArgs : EventArgs
	{
		public string Name { get; internal set; }
	}

	public class SelectionIndicatorSettings : Element
	{
		/// <summary>
		/// The indicator colour is stored but never drawn, since this stub shows no selection
		/// indicator.
		/// </summary>
		public static readonly BindableProperty ColorProperty = Bindable.Create<SelectionIndicatorSettings, Color>(nameof(Color), Color.Default);

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
	}

	[ContentProperty(nameof(Content))]
	public class SfTabItem : Element
	{
		public static readonly BindableProperty TitleProperty = Bindable.Create<SfTabItem, string>(nameof(Title));
		public static readonly BindableProperty SelectionColorProperty = Bindable.Create<SfTabItem, Color>(nameof(SelectionColor), Color.Default);
		public static readonly BindableProperty TitleFontAttributesProperty = Bindable.Create<SfTabItem, FontAttributes>(nameof(TitleFontAttributes));
		public static readonly BindableProperty TitleFontSizeProperty = Bindable.Create<SfTabItem, double>(nameof(TitleFontSize), 14d);
		public static readonly BindableProperty ContentProperty = Bindable.Create<SfTabItem, View>(nameof(Content), changed: i => (i.Parent as SfTabView)?.Realise());

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }
		public FontAttributes TitleFontAttributes { get => (FontAttributes)GetValue(TitleFontAttributesProperty); set => SetValue(TitleFontAttributesProperty, value); }
		public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }
		public string TitleFontFamily { get; set; }
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
	}

	[ContentProperty(nameof(Items))]
	public class SfTabView : ContentView
	{
		public static readonly BindableProperty VisibleHeaderCountProperty = Bindable.Create<SfTabView, int>(nameof(VisibleHeaderCount), -1);
		/// <summary>
		/// EnableSwiping and VisibleHeaderCount are stored but never read, so tabs change only
		/// through header buttons or SelectedIndex and every header is shown, unlike Syncfusion,
		/// which swipes between tabs and limits the visible headers.
		/// </summary>
		public static readonly BindableProperty EnableSwipingProperty = Bindable.Create<SfTabView, bool>(nameof(EnableSwiping), true);
		public static readonly BindableProperty SelectionIndicatorSettingsProperty = Bindable.Create<SfTabView, SelectionIndicatorSettings>(nameof(SelectionIndicatorSettings),
			changed: t => { if (t.SelectionIndicatorSettings != null) t.SelectionIndicatorSettings.Parent = t; });

		readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal };
		readonly ContentView _body = new ContentView();
		int _selectedIndex;

		public SfTabView()
		{
			Items.CollectionChanged += (s, e) => Realise();
			Content = new StackLayout { Children = { _headers, _body } };
		}

		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();
		public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }
		public bool EnableSwiping { get => (bool)GetValue(EnableSwipingProperty); set => SetValue(EnableSwipingProperty, value); }
		public SelectionIndicatorSettings SelectionIndicatorSettings { get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); set => SetValue(SelectionIndicatorSettingsProperty, value); }

		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (_selectedIndex == value)
					return;
				_selectedIndex = value;
				Realise();
				SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Name = value >= 0 && value < Items.Count ? Items[value].Title : null });
			}
		}

		internal void Realise()
		{
			_selectedIndex = Math.Min(_selectedIndex, Math.Max(Items.Count - 1, 0));
			_headers.Children.Clear();
			for (var i = 0; i < Items.Count; i++)
			{
				var index = i;
				// Headers are plain buttons showing only the title, so the item's font settings
				// and SelectionColor are not applied.
				var header = new Button();
				header.SetBinding(Button.TextProperty, new Binding(nameof(SfTabItem.Title), source: Items[i]));
				header.Clicked += (s, e) => SelectedIndex = index;
				_headers.Children.Add(header);
				Items[i].Parent = this;
			}
			_body.Content = _selectedIndex >= 0 && _selectedIndex < Items.Count ? Items[_selectedIndex].Content : null;
		}
	}
}

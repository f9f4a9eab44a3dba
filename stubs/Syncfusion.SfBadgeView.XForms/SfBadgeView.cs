// Stand-in for Syncfusion SfBadgeView and BadgeSetting (Syncfusion.SfBadgeView.XForms): the content with a badge label over it.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
	public enum BadgeType { None }
	public enum BadgeAnimation { None }

	public class BadgeSetting : Element
	{
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(BadgeSetting), Color.Default);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeSetting), Color.Default);
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSetting), 12d);

		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		[TypeConverter(typeof(FontSizeConverter))]
		public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
		/// <summary>
		/// BadgeType and BadgeAnimation are stored but never read, so the badge is a plain label
		/// with no animation, unlike Syncfusion's, which can animate it.
		/// </summary>
		public BadgeType BadgeType { get; set; }
		public BadgeAnimation BadgeAnimation { get; set; }
	}

	[ContentProperty(nameof(Content))]
	public class SfBadgeView : Grid
	{
		public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView),
			propertyChanged: (b, o, n) => ((SfBadgeView)b)._badge.IsVisible = !string.IsNullOrEmpty((string)n));

		readonly Label _badge = new Label { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };
		View _content;
		BadgeSetting _settings;

		public SfBadgeView()
		{
			_badge.SetBinding(Label.TextProperty, new Binding(nameof(BadgeText), source: this));
			Children.Add(_badge);
		}

		public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }

		public View Content
		{
			get => _content;
			set
			{
				if (_content != null)
					Children.Remove(_content);
				_content = value;
				if (value != null)
					Children.Insert(0, value);
			}
		}

		public BadgeSetting BadgeSettings
		{
			get => _settings;
			set
			{
				_settings = value;
				if (value == null)
					return;
				value.Parent = this;
				_badge.SetBinding(BackgroundColorProperty, new Binding(nameof(BadgeSetting.BackgroundColor), source: value));
				_badge.SetBinding(Label.TextColorProperty, new Binding(nameof(BadgeSetting.TextColor), source: value));
				_badge.SetBinding(Label.FontSizeProperty, new Binding(nameof(BadgeSetting.FontSize), source: value));
			}
		}
	}
}

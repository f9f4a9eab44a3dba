// Stand-in for Syncfusion SfTextInputLayout (Syncfusion.Core.XForms): hint label, input view, trailing view and helper label.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
	public enum ContainerType { Filled, Outlined }
	public enum ViewPosition { Inside }

	[ContentProperty(nameof(InputView))]
	public class SfTextInputLayout : Layout<View>
	{
		public static readonly BindableProperty HintProperty = Bindable.Create<SfTextInputLayout, string>(nameof(Hint), changed: l => l.ShowTexts());
		public static readonly BindableProperty HelperTextProperty = Bindable.Create<SfTextInputLayout, string>(nameof(HelperText), changed: l => l.ShowTexts());

		readonly Label _hint = new Label { IsVisible = false }, _helper = new Label { IsVisible = false };
		View _inputView, _trailingView;

		public SfTextInputLayout()
		{
			Arrange();
		}

		public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
		public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
		public View InputView { get => _inputView; set { _inputView = value; Arrange(); } }
		public View TrailingView { get => _trailingView; set { _trailingView = value; Arrange(); } }
		public ContainerType ContainerType { get; set; }
		public Color ContainerBackgroundColor { get; set; }
		public double OutlineCornerRadius { get; set; }
		public Thickness InputViewPadding { get; set; }
		public bool ReserveSpaceForAssistiveLabels { get; set; } = true;
		/// <summary>
		/// The password toggle, container type, corner radius, colours and stroke widths are stored
		/// but not drawn; Syncfusion draws the outline or fill from them and adds an eye button to
		/// reveal passwords.
		/// </summary>
		public bool EnablePasswordVisibilityToggle { get; set; }
		public ViewPosition TrailingViewPosition { get; set; }
		public Color FocusedColor { get; set; }
		public Color UnfocusedColor { get; set; }
		public float FocusedStrokeWidth { get; set; }
		public float UnfocusedStrokeWidth { get; set; }

		void ShowTexts()
		{
			_hint.Text = Hint;
			_hint.IsVisible = !string.IsNullOrEmpty(Hint);
			_helper.Text = HelperText;
			_helper.IsVisible = !string.IsNullOrEmpty(HelperText);
		}

		void Arrange()
		{
			Children.Clear();
			foreach (var view in new[] { _hint, _inputView, _trailingView, _helper })
				if (view != null)
					Children.Add(view);
		}

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in new[] { _hint, _inputView, _helper })
			{
				if (child == null || !child.IsVisible)
					continue;
				var rowHeight = child.Measure(width, height).Request.Height;
				var trailingWidth = child == _inputView && _trailingView != null ? _trailingView.Measure(width, rowHeight).Request.Width : 0;
				LayoutChildIntoBoundingRegion(child, new Rectangle(x, y, width - trailingWidth, rowHeight));
				if (trailingWidth > 0)
					LayoutChildIntoBoundingRegion(_trailingView, new Rectangle(x + width - trailingWidth, y, trailingWidth, rowHeight));
				y += rowHeight;
			}
		}
	}
}

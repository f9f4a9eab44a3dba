/*
 * Draws a light grey line whose size and margin follow its orientation. Thickness, Orientation and
 * both spacings share one change handler that recomputes the size and margin. StrokeType is stored
 * without a handler. A vertical line sets its width and puts the spacings left and right; a
 * horizontal line sets its height and puts them above and below.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Both names share one value, so Solid and SolidColor can be used interchangeably.
	/// </summary>
	public enum StrokeType
	{
		Solid,
		SolidColor = Solid
	}

	/// <summary>
	/// Line of Thickness across (Horizontal) or down (Vertical) its place, with spacing before and after it.
	/// </summary>
	public class Separator : BoxView
	{
		public static readonly BindableProperty ThicknessProperty = create(nameof(Thickness), typeof(double), 1d);
		public static readonly BindableProperty StrokeTypeProperty = BindableProperty.Create(nameof(StrokeType), typeof(StrokeType), typeof(Separator), StrokeType.Solid);
		public static readonly BindableProperty OrientationProperty = create(nameof(Orientation), typeof(StackOrientation), StackOrientation.Horizontal);
		public static readonly BindableProperty SpacingBeforeProperty = create(nameof(SpacingBefore), typeof(double), 0d);
		public static readonly BindableProperty SpacingAfterProperty = create(nameof(SpacingAfter), typeof(double), 0d);

		public Separator()
		{
			Color = Color.LightGray;
			// Change handlers run only when a value changes, so this call applies the defaults:
			// height 1 and no margin.
			update();
		}

		public double Thickness
		{
			get => (double)GetValue(ThicknessProperty);
			set => SetValue(ThicknessProperty, value);
		}

		public StrokeType StrokeType
		{
			get => (StrokeType)GetValue(StrokeTypeProperty);
			set => SetValue(StrokeTypeProperty, value);
		}

		public StackOrientation Orientation
		{
			get => (StackOrientation)GetValue(OrientationProperty);
			set => SetValue(OrientationProperty, value);
		}

		public double SpacingBefore
		{
			get => (double)GetValue(SpacingBeforeProperty);
			set => SetValue(SpacingBeforeProperty, value);
		}

		public double SpacingAfter
		{
			get => (double)GetValue(SpacingAfterProperty);
			set => SetValue(SpacingAfterProperty, value);
		}

		/// <summary>
		/// Registers a property of this class whose every change calls update.
		/// </summary>
		static BindableProperty create(string name, System.Type type, object defaultValue) =>
			BindableProperty.Create(name, type, typeof(Separator), defaultValue, propertyChanged: (bindable, oldValue, newValue) => ((Separator)bindable).update());

		void update()
		{
			if (Orientation == StackOrientation.Vertical)
			{
				WidthRequest = Thickness;
				Margin = new Xamarin.Forms.Thickness(SpacingBefore, 0, SpacingAfter, 0);
			}
			else
			{
				// Example: Thickness 2, SpacingBefore 8 and SpacingAfter 4 give HeightRequest 2
				// and a margin of 0,8,0,4 (left, top, right, bottom).
				HeightRequest = Thickness;
				Margin = new Xamarin.Forms.Thickness(0, SpacingBefore, 0, SpacingAfter);
			}
		}
	}
}

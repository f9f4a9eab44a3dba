/*
 * Turns on auto-sizing for text changes and caps the measured height in OnMeasure, so the editor
 * grows only up to MaxLines.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Editor that grows with its text up to MaxLines lines (0: no limit).
	/// </summary>
	public class ExpandableEditor : Editor
	{
		public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(ExpandableEditor), 0,
			propertyChanged: (bindable, oldValue, newValue) => ((ExpandableEditor)bindable).InvalidateMeasure());

		public ExpandableEditor()
		{
			AutoSize = EditorAutoSizeOption.TextChanges;
		}

		public int MaxLines
		{
			get => (int)GetValue(MaxLinesProperty);
			set => SetValue(MaxLinesProperty, value);
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var size = base.OnMeasure(widthConstraint, heightConstraint);
			// Line height is taken as 1.5 times the font size. Example: MaxLines 3 with FontSize
			// 14 caps the height at 63; a FontSize of 0 or less falls back to 14.
			var maxHeight = MaxLines * (FontSize > 0 ? FontSize : 14) * 1.5;
			if (MaxLines <= 0 || size.Request.Height <= maxHeight)
				return size;
			// Only the requested height is cut; the width and the minimum size are kept.
			return new SizeRequest(new Size(size.Request.Width, maxHeight), size.Minimum);
		}
	}
}

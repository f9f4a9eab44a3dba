// Stand-in for Syncfusion SfChart (Syncfusion.Core.XForms): keeps title, axes, series and behaviours; draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
	public enum ChartColorPalette { Metro, Custom }

	public class ChartTitle
	{
		public string Text { get; set; }
	}

	public abstract class ChartAxis
	{
		public ChartTitle Title { get; } = new ChartTitle();
	}

	public class CategoryAxis : ChartAxis
	{
		public double Interval { get; set; }
		public double LabelRotationAngle { get; set; }
	}

	public class NumericalAxis : ChartAxis { }

	public class ChartLegend { }

	public class ChartDataMarker { }

	public class ChartColorCollection : List<Color> { }

	public class ChartColorModel
	{
		public ChartColorPalette Palette { get; set; }
		/// <summary>
		/// The palette and custom brushes are only stored here, while Syncfusion's chart colours
		/// the series from them.
		/// </summary>
		public ChartColorCollection CustomBrushes { get; set; }
	}

	public abstract class ChartSeries
	{
		public IEnumerable ItemsSource { get; set; }
		public string XBindingPath { get; set; }
		public string YBindingPath { get; set; }
		public ChartDataMarker DataMarker { get; set; }
		public ChartColorModel ColorModel { get; set; } = new ChartColorModel();
		public bool EnableDataPointSelection { get; set; }
	}

	public class ColumnSeries : ChartSeries { }

	public class PieSeries : ChartSeries { }

	public abstract class ChartBehavior { }

	/// <summary>
	/// This class is empty in this stub, while Syncfusion's ChartZoomPanBehavior adds zoom and pan
	/// gestures to the chart.
	/// </summary>
	public class ChartZoomPanBehavior : ChartBehavior { }

	public class ChartSelectionChangingEventArgs : EventArgs
	{
		public int SelectedDataPointIndex { get; internal set; }
		public bool Cancel { get; set; }
	}

	public class SfChart : View
	{
		public event EventHandler<ChartSelectionChangingEventArgs> SelectionChanging;

		public ChartTitle Title { get; } = new ChartTitle();
		public ChartAxis PrimaryAxis { get; set; }
		public ChartAxis SecondaryAxis { get; set; }
		public List<ChartSeries> Series { get; } = new List<ChartSeries>();
		public ChartLegend Legend { get; set; }
		public List<ChartBehavior> ChartBehaviors { get; } = new List<ChartBehavior>();

		/// <summary>Taps the data point at the index, as a finger on the chart would.</summary>
		public void SelectDataPoint(int index) => SelectionChanging?.Invoke(this, new ChartSelectionChangingEventArgs { SelectedDataPointIndex = index });
	}
}

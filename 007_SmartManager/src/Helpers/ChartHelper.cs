/*
 * Builds a Syncfusion chart from a chart model: a category axis for element names, a numeric axis
 * for counts, one series whose kind is picked from the model's description type, colours taken
 * from the elements or from a stock palette, selectable data points and zoom/pan. When the type is
 * neither "COLUMN" nor "PIE", no chart is built and null is returned, so callers must handle a
 * missing chart.
 */
namespace SmartManager.Helpers
{
    using Syncfusion.SfChart.XForms;
    using System.ComponentModel;
    using System.Linq;
    using Color = Xamarin.Forms.Color;
    using SmartManager.Model;

    public class ChartHelper
    {
        /// <summary>
        /// A null model or Description makes both type checks false through the ?. operators, so
        /// the method returns null instead of throwing. The comparison is exact and case-sensitive,
        /// so a type of "column" also yields null.
        /// </summary>
        public SfChart CreateChart(Chart chartModel)
        {
            // Create chart
            var chart = new SfChart();

            //Initializing Primary Axis

            var primaryAxis = new CategoryAxis();
            primaryAxis.Title.Text = Properties.Resources.Tasks;
            // An interval of 1 gives every category its own label, and -90 draws the labels
            // vertically along the axis.
            primaryAxis.Interval = 1;
            primaryAxis.LabelRotationAngle = -90.0;
            chart.PrimaryAxis = primaryAxis; // Set primary axis

            // Initializing Secondary Axis
            var secondaryAxis = new NumericalAxis();
            secondaryAxis.Title.Text = Properties.Resources.Count;
            chart.SecondaryAxis = secondaryAxis; // Set secondary axis

            // Create series
            ChartSeries series = null;

            if (chartModel?.Description?.Type == "COLUMN")
            {
                // XBindingPath and YBindingPath name the element properties by string, so renaming
                // Name or Value on the element type breaks the binding without any compile error.
                series = new ColumnSeries
                {
                    ItemsSource = chartModel.Elements,
                    XBindingPath = "Name",
                    YBindingPath = "Value",
                };

            }

            // This is a separate check rather than an else branch, but the type can equal only one
            // of the two strings, so at most one series is created.
            if (chartModel?.Description?.Type == "PIE")
            {
                series = new PieSeries
                {
                    ItemsSource = chartModel.Elements,
                    XBindingPath = "Name",
                    YBindingPath = "Value",
                };

                // Only pie charts get a legend; the column chart shows none.
                chart.Legend = new ChartLegend();
            }

            // Returning here skips the marker, colour and behaviour setup, so no half-built chart
            // leaves the method.
            if (series == null)
            {
                return null;
            }

            // Create data marker
            series.DataMarker = new ChartDataMarker();

            // Custom colours are used only when every element has a colour; otherwise the
            // built-in palette below applies.
            if (chartModel.Elements.Count > 0 && chartModel.Elements.All(e => !string.IsNullOrEmpty(e.Color)))
            {
                // Brushes are added in element order, so element i is drawn with the i-th colour.
                var colorCollection = new ChartColorCollection();

                foreach (var element in chartModel.Elements)
                {
                    colorCollection.Add(Color.FromHex(element.Color));
                }

                series.ColorModel = new ChartColorModel
                {
                    Palette = ChartColorPalette.Custom,
                    CustomBrushes = colorCollection
                };
            }
            else
            {
                // This branch also covers an empty Elements list, because the custom branch needs
                // at least one element.
                series.ColorModel.Palette = ChartColorPalette.Metro;
            }

            // Customize the specific element in the series by tapping.
            series.EnableDataPointSelection = true;

            chart.Series.Add(series);

            // Initialize the chart behavior.
            var zoomPanbehavior = new ChartZoomPanBehavior();
            chart.ChartBehaviors.Add(zoomPanbehavior);

            return chart;
        }
    }
}

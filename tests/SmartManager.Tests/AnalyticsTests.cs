/*
 * Checks the analytics list and the charts built from the tasks the server stores. OpenAnalytics
 * signs in, opens the menu and taps the Analytics row or a row a given number below it. Chart
 * reaches into the live page tree for the SfChart, so tests can check series type, palette and
 * legend, which the printed text does not show. One test follows a chart to its detail chart, then
 * to the tasks behind a point, then to one task. The other checks a folder's own list and a count
 * changed on the server.
 */
using System.Linq;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SmartManager.Tests
{
    /// <summary>Job 26: the analytics list and its charts, built from the tasks the server stores.</summary>
    public class AnalyticsTests
    {
        static ConsoleScreen OpenAnalytics(Phone phone, int folder = 0)
        {
            var screen = phone.SignIn();
            screen.Send("menu");
            // The row is the Analytics entry's row plus the offset. Offset 0 opens Analytics
            // itself, and the folder test passes 2 to reach a row below it.
            screen.Send($"row 1 {screen.Wait("Audits").RowOf("Analytics") + folder}");
            return screen;
        }

        /// <summary>
        /// This works only while MainPage is a FlyoutPage whose detail is a NavigationPage showing
        /// a ContentPage with the chart as content. Otherwise an `as` yields null and the next
        /// member access throws.
        /// </summary>
        static SfChart Chart(ConsoleScreen screen) => (((screen.App.MainPage as FlyoutPage).Detail as NavigationPage).CurrentPage as ContentPage).Content as SfChart;

        [Fact]
        public void A_chart_opens_its_detail_chart_then_the_tasks_behind_a_point_and_a_tapped_card_its_task()
        {
            using var phone = new Phone();
            var screen = OpenAnalytics(phone);
            screen.Send($"pull {screen.N("list")}");

            screen.Open("Tasks by performer").Wait("chart:");
            Assert.Contains("chart: Tasks by performer\n  row 1: Olena Kovalenko = 8\n  row 2: Taras Melnyk = 2\n  row 3: Maria Shevchuk = 1", screen.Text);
            screen.Send($"row {screen.N("chart:")} 1");
            Assert.Contains("(ChartPage)", screen.Text);
            Assert.Contains("row 1: Planned = 5\n  row 2: In work = 2\n  row 3: Done = 1", screen.Text);
            // Point 2 of the detail chart opens the task range behind it. The checks confirm that
            // a task outside that point is left out.
            screen.Send($"row {screen.N("chart:")} 2");

            screen.Wait("Give feedback on the new procedure");
            Assert.Contains("(TasksRangePage)", screen.Text);
            Assert.Contains("Update the price list", screen.Text);
            Assert.DoesNotContain("Prepare the quarterly report", screen.Text);
            screen.Tap("Give feedback on the new procedure");
            Assert.Contains("editor: \"Fill in the feedback form\"", screen.Wait("(EditTaskPage)").Wait("editor: \"Fill").Text);
        }

        [Fact]
        public void A_folder_lists_its_own_analytics_and_the_chart_takes_its_type_colours_and_counts_from_the_server()
        {
            using var phone = new Phone();
            var screen = OpenAnalytics(phone, 2).Wait("Tasks by performer");
            Assert.Contains("(AnalyticsPage)", screen.Text);
            Assert.DoesNotContain("My tasks by status", screen.Text);

            screen.Open("Tasks by performer").Wait("chart:");
            var pie = Assert.IsType<PieSeries>(Chart(screen).Series.Single());
            Assert.NotNull(Chart(screen).Legend);
            Assert.Equal(ChartColorPalette.Custom, pie.ColorModel.Palette);
            Assert.Equal(Color.FromHex("#1EAA33"), pie.ColorModel.CustomBrushes[1]);

            screen.Send("menu");
            screen.Send($"row 1 {screen.RowOf("Analytics") + 1}");
            // The store is changed under its lock because the app may be reading it. The chart
            // opened next must show the new status in its counts.
            lock (phone.Server.Store)
                phone.Task(101)["STATUS"] = "+";
            screen.Open("My tasks by status").Wait("chart:");
            var column = Assert.IsType<ColumnSeries>(Chart(screen).Series.Single());
            Assert.Equal(ChartColorPalette.Metro, column.ColorModel.Palette);
            Assert.Null(Chart(screen).Legend);
            Assert.Contains("row 1: Planned = 6\n  row 2: In work = 3\n  row 3: Done = 2", screen.Text);
        }
    }
}

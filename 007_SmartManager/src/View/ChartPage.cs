/*
 * Shows a Syncfusion chart built by ChartHelper from the view model's chart, and turns a tap on a
 * data point into navigation instead of selection. A point with a detail view opens a new chart
 * page for it, keeping the analytic id and result. Otherwise, for TASKS analytics, the tap opens
 * the range of tasks behind the point's keys.
 */
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using SmartManager.Helpers;
using SmartManager.ViewModel;
using Syncfusion.SfChart.XForms;

namespace SmartManager.View
{
    /// <summary>
    /// Drill-down chart of an analytic element; its points open deeper charts or the tasks behind them.
    /// </summary>
    public class ChartPage : BaseContentPage<ChartPageViewModel>
    {
        public ChartPage(ChartPageViewModel viewModel) : base(viewModel)
        {
            Title = ViewModel.Name;

            SfChart chart = new ChartHelper().CreateChart(ViewModel.Chart);
            // When no chart can be built, the page keeps only its title and has no content.
            if (chart == null)
                return;

            chart.Title.Text = ViewModel.Name;
            chart.SelectionChanging += ChartOnSelectionChanging;
            Content = chart;
        }

        void ChartOnSelectionChanging(object sender, ChartSelectionChangingEventArgs e)
        {
            // Cancelling keeps the tapped point from staying selected; the tap only navigates.
            e.Cancel = true;
            var element = ViewModel.Chart.Elements[e.SelectedDataPointIndex];
            if (element.DetailView != null)
            {
                Navigation.PushAsync(new ChartPage(new ChartPageViewModel(ViewModel.AnalyticId, element.Name, ViewModel.AnalyticResult, element.DetailView)));
            }
            else if (ViewModel.AnalyticResult == "TASKS")
            {
                var page = new TasksRangePage(new TasksRangePageViewModel(element.Keys));
                page.ViewModel.Title = Properties.Resources.Tasks;
                NavigationExtensions.SmartPush(Navigation, page, true);
            }
        }
    }
}

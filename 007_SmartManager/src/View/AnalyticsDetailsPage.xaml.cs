/*
 * Shows one analytic as a chart. The chart is built at construction if an analytic is present and
 * rebuilt after the view model refreshes on load. Tapping a data point opens either a chart page
 * for that element's detail view or, for task results, a page of the element's tasks.
 */
using Common.CoreStandard.Tools;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.ViewModel;
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SmartManager.View
{
    public partial class AnalyticsDetailsPage : AnalyticsDetailsPageXaml
    {
        public AnalyticsDetailsPage(AnalyticsDetailsPageViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);

            Title = ViewModel.Title;
            // With no analytic here, the chart is built only by the refresh that OnLoaded starts.
            if (ViewModel.Analytic != null)
            {
                setChart();
            }
        }

        private void setChart()
        {
            SfChart chart = new ChartHelper().CreateChart(ViewModel.Analytic.Chart);
            // When the helper returns no chart, the page keeps its current content.
            if (chart == null)
            {
                return;
            }

            chart.Title.Text = ViewModel.Analytic.Chart.Description.Name;
            chart.SelectionChanging += ChartOnSelectionChanging;

            Content = chart;
        }

        void ChartOnSelectionChanging(object sender, ChartSelectionChangingEventArgs e)
        {
            // Cancelling stops the chart from showing a selection, so the tap is used only for
            // navigation.
            e.Cancel = true;
            var dataPointIndex = e.SelectedDataPointIndex;
            // The chart's point index is used as an index into the elements list, so both must be
            // in the same order.
            var element = ViewModel.Analytic.Chart.Elements[dataPointIndex];
            if (element.DetailView != null)
            {
                Navigation.PushAsync(new ChartPage(new ChartPageViewModel(ViewModel.Analytic.Id, element.Name, ViewModel.Analytic.Result, element.DetailView)));
            }
            else
            {
                // Elements without a detail view lead somewhere only when the result is TASKS;
                // otherwise the tap does nothing.
                if (ViewModel.Analytic.Result == "TASKS")
                {
                    var page = new TasksRangePage(new TasksRangePageViewModel(element.Keys));
                    page.ViewModel.Title = Properties.Resources.Tasks;
                    NavigationExtensions.SmartPush(Navigation, page, true);

                    return;
                }
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            RefreshAnalyticsDetails();
        }

        public async void RefreshAnalyticsDetails()
        {
            await ViewModel.RefreshAnalytic();
            setChart();
        }
    }
}

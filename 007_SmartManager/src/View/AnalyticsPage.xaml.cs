/*
 * Lists analytics with a search box: typed text goes into the view model, which rebuilds the
 * filtered list. A tapped row becomes the only current one, then on phones it is pushed as a chart
 * page, and on other screens it is sent through MessagingCenter. Adding an analytic opens a modal
 * page, and that page's added event adds the result to the list and closes it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnalyticsPage : AnalyticsPageXaml
	{
		public AnalyticsPage()
		{
			InitializeComponent();
		}

		public async Task RefreshAnalytics()
		{
			await ViewModel.RefreshAnalytics();
		}

		private async void onSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			ViewModel.SearchText = e.NewTextValue;
			await ViewModel.MakeFilteredAnalytics();
		}

		private void onItemTapped(object sender, ItemTappedEventArgs e)
		{
			openAnalytics(e.Item as AnalyticsViewModel);
		}

		/// <summary>
		/// Phones open the chart page; tablets leave it to whoever handles AnalyticsClickedAction.
		/// </summary>
		private async void openAnalytics(AnalyticsViewModel analyticsVM)
		{
			if (analyticsVM == null)
				return;

			// Clears the previous highlight so that at most one row of the filtered list is
			// current.
			foreach (var item in ViewModel.FilteredAnalytics.Where(a => a.IsCurrent))
				item.IsCurrent = false;
			analyticsVM.IsCurrent = true;

			if (Device.Idiom != TargetIdiom.Phone)
			{
				MessagingCenter.Send(ApplicationBase.Current, "AnalyticsClickedAction", analyticsVM);
				return;
			}

			await Navigation.PushAsync(new AnalyticsDetailsPage(new AnalyticsDetailsPageViewModel(analyticsVM)));
			// The highlight is dropped once the push has completed.
			analyticsVM.IsCurrent = false;
		}

		private async void onAddAnalyticsClicked(object sender, EventArgs e)
		{
			var addPage = new AddAnalyticsPage();
			addPage.AddCancelButton();
			addPage.OnAnalyticsAdded += async (o, args) =>
			{
				ViewModel.AddNewAnalytics(args.Analytics);
				await Navigation.PopModalAsync();
			};
			await Navigation.PushModalAsync(addPage.WithinNavigationPage());
		}
	}

	public class AnalyticsPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<AnalyticsPageViewModel>
	{
	}
}

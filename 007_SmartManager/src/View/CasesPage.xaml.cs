/*
 * Lists cases with a search box that refilters them through the view model, and opens a tapped
 * case. On phones the case opens as a pushed edit page whose changes flow back into this list; on
 * other screens it goes out through the CaseClickedAction message. Adding a case needs a network
 * connection. When the modal add page reports a new case, it is added to the list, the modal
 * closes, and the case opens as if it had been tapped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CasesPage : CasesPageXaml
	{
		public CasesPage()
		{
			InitializeComponent();
		}

		public async Task RefreshCases()
		{
			await ViewModel.RefreshCases();
		}

		private async void onSearchTextChanged(object sender, TextChangedEventArgs e)
		{
			ViewModel.SearchText = e.NewTextValue;
			await ViewModel.MakeFilteredCases();
		}

		private void onItemTapped(object sender, ItemTappedEventArgs e)
		{
			openCase(e.Item as CaseViewModel);
		}

		/// <summary>
		/// Phones open the case page; tablets leave it to whoever handles CaseClickedAction.
		/// </summary>
		private async void openCase(CaseViewModel caseVM)
		{
			if (caseVM == null)
				return;

			// Clears every other highlighted row so that only caseVM stays current.
			foreach (var item in ViewModel.FilteredCases.Where(c => c.IsCurrent))
				item.IsCurrent = false;
			caseVM.IsCurrent = true;

			if (Device.Idiom != TargetIdiom.Phone)
			{
				MessagingCenter.Send(ApplicationBase.Current, "CaseClickedAction", caseVM);
				return;
			}

			var page = new EditCasePage(caseVM);
			// The edit page raises OnCaseChanged with the changed case as sender, and the list
			// updates its copy from it.
			page.ViewModel.OnCaseChanged += (o, args) => ViewModel.UpdateCase((CaseViewModel)o);
			await Navigation.PushAsync(page);
			caseVM.IsCurrent = false;
		}

		private async void onAddCaseClicked(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddCaseYouNeedNetworkConnection, AppResources.Ok);
				return;
			}

			var addPage = new AddCasePage();
			addPage.AddCancelButton();
			addPage.OnCaseAdded += async (o, args) =>
			{
				ViewModel.AddNewCase(args.Case);
				await Navigation.PopModalAsync();
				// Runs after the modal is popped, so on phones the edit page is pushed onto this
				// page's own navigation stack.
				openCase(args.Case);
			};
			await Navigation.PushModalAsync(addPage.WithinNavigationPage());
		}
	}

	public class CasesPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<CasesViewModel>
	{
	}
}

/*
 * Shows a list of cases to pick from. Selecting one raises OnCaseChoosed with the matching case
 * and pops this page. A toolbar button opens a modal add-case page, and the case it returns is
 * added to the view model. Adding is refused with an alert while the network is unreachable.
 */
using System;
using Common.CoreStandard;
using SmartManager.Model;
using SmartManager.Properties;
using AppResources = SmartManager.Properties.Resources;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseCasePage : ChooseCasePageXaml
	{
		public event EventHandler<CaseChooseEventArgs> OnCaseChoosed;

		public ChooseCasePage()
		{
			this.InitializeComponent();
			this.ViewModel.Title = AppResources.SpecifyCase;
			var addToolbarItem = new ToolbarItem() {
				AutomationId = "NewCase",
				BindingContext = this.ViewModel,
				Text = AppResources.NewCase,
				Icon = "sm_plus_toolbar.png",
				Order = ToolbarItemOrder.Primary,
			};
			addToolbarItem.Clicked += (sender, args) => this.onAddCaseClicked(sender, args);
			this.ToolbarItems.Add(addToolbarItem); 
		}

		/// <summary>
		/// If the id matches no case, no event is raised, but the page is still popped.
		/// </summary>
		private async void caseChoosed(int id)
		{
			var @case = this.ViewModel.GetCaseById(id);
			if(@case != null)
			{
				this.OnCaseChoosed?.Invoke(this, new CaseChooseEventArgs(@case));
			}
			await this.Navigation.PopAsync();
		}

		private void onItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
				if (e.SelectedItem as CaseViewModel != null)
				{
					this.caseChoosed((e.SelectedItem as CaseViewModel).Id);
				}
			}
			// Resetting the selection re-enters this handler with a null item, which the null
			// check skips.
			casesListView.SelectedItem = null;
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
			// The new case only joins this page's list; OnCaseChoosed is not raised for it.
			addPage.OnCaseAdded += (o, args) =>  {
				this.ViewModel.AddNewCase(args.Case);
			};
			await this.Navigation.PushModalAsync(addPage.WithinNavigationPage());
		}
	}

	public class ChooseCasePageXaml : Common.CoreStandard.ViewModel.BaseContentPage<ChooseCaseViewModel>
	{
	}

	public class CaseChooseEventArgs : EventArgs
	{
		public Case SelectedCase { get; set; }

		public CaseChooseEventArgs(Case selectedCase)
		{
			this.SelectedCase = selectedCase;
		}

		public CaseChooseEventArgs()
		{
		}
	}
}

/*
 * Lets the user pick a case folder, add one by name, or delete one from a row's menu. A pick
 * raises OnFolderChoosed with the folder and then pops the page, so listeners run before the page
 * goes away.
 */
using System;
using SmartManager.Model;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = SmartManager.Properties.Resources;

namespace SmartManager.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseCaseFolderPage : ChooseCaseFolderPageXaml
	{
		public event EventHandler<CaseFolderChooseEventArgs> OnFolderChoosed;

		public ChooseCaseFolderPage(CaseFolder current)
		{
			InitializeComponent();
			ViewModel.CurrentFolder = current;
		}

		private async void onItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (!(e.SelectedItem is CaseFolder folder))
				return;

			// Clearing the selection at once lets the same folder be tapped again later.
			foldersListView.SelectedItem = null;
			OnFolderChoosed?.Invoke(this, new CaseFolderChooseEventArgs(folder));
			await Navigation.PopAsync();
		}

		private async void onAddFolderClicked(object sender, EventArgs e)
		{
			var name = await DisplayPromptAsync(AppResources.Folder, AppResources.SpecifyFolder, AppResources.Add, AppResources.Cancel);
			// Blank or cancelled input adds nothing.
			if (!string.IsNullOrWhiteSpace(name))
				await ViewModel.AddNewFolder(name);
		}

		private void onDeleteClicked(object sender, EventArgs e)
		{
			if ((sender as MenuItem)?.CommandParameter is CaseFolder folder)
				ViewModel.DeleteCaseFolder(folder);
		}
	}

	public class ChooseCaseFolderPageXaml : Common.CoreStandard.ViewModel.BaseContentPage<ChooseCaseFolderViewModel>
	{
	}
}

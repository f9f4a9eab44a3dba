using System;
using Common.CoreStandard;
using Smartmanager.View;
using SmartManager.Model.BusinessProcess;
using SmartManager.Properties;
using SmartManager.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartManager.View
{
	public partial class ForceBPMTaskEditPage: ForceBPMTaskEditPageXaml
	{
		

		private void OnViewEvent(ApplicationBase sender)
		{
			// Unfocusing on any view event hides the keyboard for the comment field.
			commentEditor.Unfocus();
		}

		private async void Save()
		{
			await ViewModel.Save();
		}

		private async void returnToExecutor_Handler(object sender, EventArgs e)
		{
			var page = new ReasonPage(Resources.IndicateTheReasonForTheReturn, Resources.IndicateTheReasonForTheReturn);
			page.OnReasonAdded += async (o, args) =>
			{
				var result = await ViewModel.ReturnToExecutor(args.Reason);
				// On failure nothing reloads and this page stays open.
				if (result.Success)
				{
					OnLoaded();
					await Navigation.PopAsync();
				}

			};
			// The handler is subscribed before the modal is pushed, so a reason entered on that
			// page always reaches ReturnToExecutor.
			await Navigation.PushModalAsync(page.WithinNavigationPage());
		}
	}

}

using Common.CoreStandard.Controls;
using Plugin.Media;
using Plugin.CustomFilePicker.Abstractions;
using Syncfusion.SfBadgeView.XForms;
using Syncfusion.SfKanban.XForms;
using System;
using Common.CoreStandard.ViewModel;
using Common.EUSignStandard;
using Common.CoreStandard;
using SmartManager.Controls;
using SmartManager.Enums;
using SmartManager.Extensions;
using SmartManager.Models;
using SmartManager.Service;
using SmartManager.Properties;
using SmartManager.View.Popups;
using SmartManager.ViewModel;
using SmartManager.ViewModel.Popups;
using MimeTypes = Common.CoreStandard.Common.MimeTypes;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.TabView;
using SmartManager.Model.Result;

namespace SmartManager.View
{
	public partial class EditDocumentTaskAttachmentPage
	{
		private async void OnReturnToExecutor(object sender, EventArgs eventArgs)
		{
			ReasonPage returnReasonPage = new ReasonPage(
				Resources.IndicateTheReasonForTheReturn,
				Resources.IndicateTheReasonForTheReturn);
			
			// The handler is attached on every tap because each tap builds a fresh ReasonPage.
			returnReasonPage.OnReasonAdded += Ctp_OnReasonAdded;

			// Shown modally inside its own navigation page.
			await Navigation.PushModalAsync(returnReasonPage.WithinNavigationPage(false));
		}

		/// <summary>
		/// Runs only when the reason page raises OnReasonAdded. If the return fails, nothing is
		/// reloaded and this page stays open.
		/// </summary>
		private async void Ctp_OnReasonAdded(object o, ReasonEventArgs args)
        {
            ResultBase result = await ViewModel.ReturnToExecutor(args.Reason);
            if (result.Success)
            {
                // Reload before popping so the task's new state is applied first; the page is then
                // closed.
                OnLoaded();
                await Navigation.PopAsync();
            }
        }
	}
}

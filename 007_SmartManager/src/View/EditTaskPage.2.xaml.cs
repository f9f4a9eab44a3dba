using System;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Exceptions;
using Common.CoreStandard.File;
using Common.CoreStandard.Http;
using Common.CoreStandard.Resources;
using Common.CoreStandard.Shared;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using SignalR.CoreStandard.Hubs.WorkflowBelralio;
using Syncfusion.SfListView.XForms;
using MimeTypes;
using Newtonsoft.Json;
using SmartManager.Enums;
using SmartManager.Helpers;
using SmartManager.Hub;
using SmartManager.Model;
using SmartManager.Properties;
using SmartManager.ViewModel;
using SmartManager.Wcf;
using SmartManager.Wms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Path = System.IO.Path;

namespace SmartManager.View {
	public partial class EditTaskPage : EditTaskPageXaml {
		private async void OnBaseTaskTapped(object sender, EventArgs e) {
			var documentViewModel = new DocumentViewModel(ViewModel.ParentTask);

			Page page;

			// && binds tighter than ||, so a "?" status always takes this branch, whatever
			// IsGenerate and Arso hold; otherwise it needs both IsGenerate false and Arso empty.
			if (!documentViewModel.IsGenerate && string.IsNullOrEmpty(documentViewModel.Arso) || documentViewModel.Status == "?") {
				// The null-or-empty check comes before CompareEx, so a missing ExternalSource
				// falls through to EditTaskPage.
				if (!string.IsNullOrEmpty(documentViewModel.ExternalSource) && Text.CompareEx(documentViewModel.ExternalSource, "C"))
					page = new ForceBPMTaskEditPage(documentViewModel);
				else
					page = new EditTaskPage(documentViewModel);
			} else {
				page = new EditDocumentTaskAttachmentPage(documentViewModel);
			}

			// PushAsync is not awaited, so the handler returns before navigation completes.
			Navigation.PushAsync(page);
		}

		private async void approveTask(string submissions = null) {
			// Approval is refused offline before any result is asked for, so the user never enters
			// a result that cannot be sent.
			if (!ApplicationBase.IsNetworkReachable) {
				await DisplayAlert(Resources.OfflineMode, Resources.ToApproveTaskYouNeedNetworkConnect, Resources.Ok);
				return;
			}

			if (ViewModel.NeedComment) {
				var reasonPage = new ReasonPage(Resources.Result, Resources.SpecifyResult);
				reasonPage.AddCancelButton();
				// Approval runs only if the reason page raises OnReasonAdded; cancelling that page
				// approves nothing.
				reasonPage.OnReasonAdded += (o, args) => { approveDocument(args.Reason, submissions); };
				await Navigation.PushModalAsync(reasonPage.WithinNavigationPage());
			} else
				approveDocument(string.Empty, submissions);
		}
	}
}

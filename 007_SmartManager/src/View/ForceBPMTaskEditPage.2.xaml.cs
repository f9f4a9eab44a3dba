using System;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Common.CoreStandard.Helpers;
using MimeTypes;
using Plugin.SimpleLogger;
using SmartManager.Controls;
using SmartManager.Helpers;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Properties;
using SmartManager.Tools;
using SmartManager.View.Base;
using SmartManager.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.CoreStandard.Tools;
using System.Collections.Generic;
using System.Linq;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using System.Threading.Tasks;

namespace SmartManager.View
{
    /// <summary>
    /// Force BPM Task Edit Page
    /// </summary>
	[XamlFilePath("View\\ForceBPMTaskEditPage.xaml")]
	public partial class ForceBPMTaskEditPage : ForceBPMTaskEditPageXaml
    {
        #region Methods
        private void onSubTaskTapped(SubtaskViewModel vm)
        {
            var subViewModel = new DocumentViewModel(vm.AllInfo);
            // && binds tighter than ||, so a status of "?" always opens a task page, even for
            // generated tasks or tasks with Arso set.
            ContentPage page;
            // Go to the Task page
            if (!subViewModel.IsGenerate && string.IsNullOrEmpty(subViewModel.Arso) || subViewModel.Status == "?")
            {
                // Tasks whose external source matches "C" reopen in this same page type; other
                // task pages use EditTaskPage.
                if (!string.IsNullOrEmpty(subViewModel.ExternalSource) && subViewModel.ExternalSource.CompareEx("C"))
                {
                    page = new ForceBPMTaskEditPage(subViewModel, false);
                }
                else page = new EditTaskPage(subViewModel, false);
            }
            // Go to the Document Attachment page
            else page = new EditDocumentTaskAttachmentPage(subViewModel, false);

            // Only pages derived from EditTaskPageBase expose the change events; other pages are
            // pushed without refreshing the subtask list on return.
            var pageWithEvents = page as EditTaskPageBase;

            if(pageWithEvents != null)
            {
                // Each handler updates the subtask model first, then waits 200 ms before redrawing
                // the list, so the redraw always follows the data change.
                pageWithEvents.ViewModel.TaskChanged += async (obj, args) =>
                {
                    ViewModel.UpdateSubtask((EditTaskViewModel)obj);
                    await Task.Delay(200);
                    detailsListView.UpdateView?.Invoke();
                };

                pageWithEvents.ViewModel.TaskDeleted += async (o, args) =>
                {
                    // The event data must be the deleted subtask's int identifier; any other type
                    // makes this cast throw.
                    ViewModel.DeleteSubtask((int)args.Data);
                    await Task.Delay(200);
                    detailsListView.UpdateView?.Invoke();
                };

                pageWithEvents.TaskExecuted += async (sender, args) =>
                {
                    ViewModel.UpdateSubtask((EditTaskViewModel)sender);
                    await Task.Delay(200);
                    detailsListView.UpdateView?.Invoke();
                };
            }

            Navigation.PushAsync(page);

        }

        private async void deleteTask()
        {
            // Are we sure
            if (!await DisplayAlert(Common.CoreStandard.Properties.Resources.Confirmation, Resources.DeleteTaskSure, Resources.Yes, Resources.No))
                return;

            // The loading overlay stays up until the delete call finishes.
            var result = await ViewModel.DeleteTask().ExecuteWithLoading(Resources.DeletingTask);

            if (result.Success)
            {
                await Navigation.PopAsync();
            }
            else
            {
                // Falls back to a generic message when the server returns no error text.
                var msg = string.IsNullOrEmpty(result.ErrorMessage) ? Resources.ErrorWhileDeletingTask : result.ErrorMessage;
                ApplicationBase.Current.ShowToast(msg, Acr.UserDialogs.ToastPosition.Top);
            }
        }

        private void OnBaseTaskTapped(object sender, EventArgs e)
        {
            var viewModel = new DocumentViewModel(ViewModel.ParentTask);

            ContentPage page;
            // Go to the Task page
            if (!viewModel.IsGenerate && string.IsNullOrEmpty(viewModel.Arso) || viewModel.Status == "?")
            {
                if (!string.IsNullOrEmpty(viewModel.ExternalSource) && viewModel.ExternalSource.CompareEx("C"))
                {
                    page = new ForceBPMTaskEditPage(viewModel, false);
                }
                else page = new EditTaskPage(viewModel, false);
            }
            // Go to the Document Attachment page
            else page = new EditDocumentTaskAttachmentPage(viewModel, false);


            Navigation.PushAsync(page);
        }

        private async void approveTask(string submissions = null)
        {
            // Approval needs a connection; offline, the user is told and nothing is sent.
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Resources.OfflineMode, Resources.ToApproveTaskYouNeedNetworkConnect, Resources.Ok);
                return;
            }


            if (ViewModel.NeedComment)
            {
                var reasonPage = new ReasonPage(Resources.Result, Resources.SpecifyResult);
                reasonPage.AddCancelButton();

                // Approval runs only when a reason is entered; cancelling the reason page leaves
                // the task unapproved.
                reasonPage.OnReasonAdded += (o, args) => approveDocument(args.Reason, submissions);

                await Navigation.PushModalAsync(reasonPage.WithinNavigationPage(false));
            }
            else
            {
                approveDocument(string.Empty, submissions);
            }
        }

        public async void onAddAttachmentClicked(object sender, EventArgs e)
        {
            var view = sender as StackLayout;
            // The sender must be a StackLayout whose first three children are Labels holding the
            // key, definition code and key type, in that order; otherwise this throws.
            var key = (view.Children[0] as Label).Text.ToInt32();
            var definitionCode = (view.Children[1] as Label).Text;
            var businessObjectKeyType = (view.Children[2] as Label).Text.ToInt32();
            var selectedTypeName = string.Empty;

            // If we have different file types. Ask which one the user wants to upload
            if (ViewModel.AttachmentsTypesByBusinessObjectKey.TryGetValue(key, out List<AttachmentType> allowedTypes) && allowedTypes != null && allowedTypes.Count > 0)
            {
                if (allowedTypes.Count > 1)
                {
                    var availableTypes = allowedTypes.Select((type) => type.Name).ToList();
                    // If the user cancels, the Cancel button text comes back, which normally
                    // matches no type name, so the later lookup returns.
                    var selected = await DisplayActionSheet(Resources.AttachMediaFile, Resources.Cancel, null, availableTypes.ToArray());

                    selectedTypeName = selected;
                }
                // Take the only option available
                else selectedTypeName = allowedTypes.First().Name;


            }

            // An empty name also covers keys with no allowed types, so allowedTypes is never null
            // below this check.
            if (string.IsNullOrEmpty(selectedTypeName))
                return;

            var sourceType = allowedTypes.FirstOrDefault((type) => type.Name.CompareEx(selectedTypeName));
            if (sourceType == null)
                return;

            var availableMemeTypes = new List<string>();
            // Add the extensions based on the selection
            var extensions = sourceType.FileExtensions?.Split(',');

            if(extensions != null)
            {
                foreach (var extension in extensions)
                {
                    if (string.IsNullOrEmpty(extension)) 
                        continue;
                    // iOS pickers filter by type identifiers and Android by MIME types. For
                    // example, "pdf" becomes "application/pdf" on Android.
                    var extensionType = Device.RuntimePlatform == Device.iOS ? FileExtensionService.GetExtensionType(extension) : MimeTypeMap.GetMimeType(extension);

                    availableMemeTypes.Add(extensionType);
                }
            }

            // Nothing checked. Allow all
            if (!availableMemeTypes.Any())
            {
                // Allow all
                string allMimeTypes = Device.RuntimePlatform == Device.iOS ? "public.content" : "*/*";

                availableMemeTypes.Add(allMimeTypes);
            }

            try
            {
                FileData fileData;

                // The busy state only covers the picker, not the upload that follows.
                using(new Busy(ViewModel))
                {
                    fileData = await CrossFilePicker.Current.PickFile(availableMemeTypes.ToArray());
                }


                if (fileData == null)
                    return;

                await ViewModel.AddAttachment(fileData, definitionCode, key, businessObjectKeyType);
            }
            catch (Exception)
            {
                return;
            }
        }

        private async void addContent()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Resources.OfflineMode, Resources.ToAddAttachmentYouNeedNetworkConn, Resources.Ok);
                return;
            }

            var fileData = await AttachmentHelper.PickFileAsync();

            if (fileData == null) 
                return;

            // The returned task is not awaited, so the method returns before the attachment is
            // added.
            ViewModel.AddAttachment(fileData);
        }
        #endregion
    }
}

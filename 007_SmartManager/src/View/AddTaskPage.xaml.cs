/*
 * Code-behind for a task-creation page that fills an AddTaskViewModel with a performer, resolution
 * text, planned date, co-executors, observers, a case and attachments, then submits it. Each
 * attachment is added to ViewModel.Attachments on the main thread with IsLoading set, then
 * uploaded, and the flag is cleared once the upload finishes. User and case selection push chooser
 * pages whose events write the picks back into the view model. The toolbar Create item checks its
 * inputs, runs AddTaskNewScheme behind a loading indicator, raises TaskAdded on success and closes
 * the page with PopModalAsync.
 */
using Common.CoreStandard;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using SmartManager.Controls;
using SmartManager.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using Common.CoreStandard.View;
using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.FilePicker;
using Plugin.Media.Abstractions;
using SmartManager.Helpers;
using AttachmentHelper = SmartManager.Helpers.AttachmentHelper;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Settings = SmartManager.Helpers.Settings;

namespace SmartManager.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTaskPage : AddTaskPageXaml
    {
        /// <summary>
        /// Raised only after a successful submission, with arguments built from the view model,
        /// just before the page is popped.
        /// </summary>
        public event EventHandler<TaskEventArgs> TaskAdded;

        public AddTaskPage(AddTaskViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);
            ToolbarItem tb = new ToolbarItem
            {
                Text = Properties.Resources.Create
            };
            
            // On iOS the Create item gets a priority below the default of zero, which changes its
            // place among the toolbar items.
            if (Device.RuntimePlatform == "iOS")
            {
                tb.Priority = -1;
            }

            tb.Clicked += onAddTaskClicked;
            ToolbarItems.Add(tb);
            
            // The view model's own events reuse the page's tap handlers, so both routes open the
            // same chooser pages.
            ViewModel.CoExecutorClicked += (sender, args) => onCoExecutorsTapped(sender, args);
            ViewModel.ObserverClicked += (sender, args) => onObserversTapped(sender, args);

            // When this setting is false, the co-executor and observer sections are hidden from
            // the form.
            if (Settings.Properties.UserTasksActions == false)
            {
                CoExecutorsLayout.IsVisible = false;
                ObserversLayout.IsVisible = false;
            }
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // Focus goes to the resolution editor, whose text onAddTaskClicked requires before it
            // submits.
            resolutionEditor.Focus();
        }

        #region Attachments

        public async void onAddImageClicked(object sender, EventArgs e)
        {
            // The picked file is passed on unchecked, because attachMediaFile returns early on a
            // null file or an empty path.
            var mediaFile = await AttachmentHelper.PickMediaFileAsync(this);

            attachMediaFile(mediaFile);
        }

        private async void attachMediaFile(MediaFile mediaFile)
        {
            if (string.IsNullOrEmpty(mediaFile?.Path))
            {
                return;
            }

            // The extension is stored without its dot, so a path ending in photo.jpg gives FileExt
            // "jpg" and FileName "photo.jpg".
            AttachmentViewModel attach = new AttachmentViewModel()
            {
                FileExt = Path.GetExtension(mediaFile.Path).Replace(".", string.Empty),
                FileName = Path.GetFileName(mediaFile.Path),
                LocalFilePath = mediaFile.Path,

                IsLoading = true,
            };

            // The bound collection is changed on the UI thread, and the upload below starts
            // without waiting for this add to run.
            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.Attachments.Add(attach);
                ViewModel.HasAttachments = true;
            });

            // IsLoading stays true for the whole upload, so the list can show the item as in
            // progress.
            await attach.UploadFileOnServer();

            attach.IsLoading = false;
        }

        public async void onAddContentClicked(object sender, EventArgs e)
        {
            var fileData = await AttachmentHelper.PickFileAsync();

            // A null result ends the handler with nothing attached.
            if (fileData == null) return;

            string fileName = fileData.FileName;
            byte[] content = fileData.DataArray;
            // The picked bytes are written to a temp-folder file, so this attachment has a local
            // path like media attachments do, and its name and extension come from the path that
            // FileHelper.Create returns.
            string tempFolderPath = await DependencyService.Get<global::Common.CoreStandard.Helpers.IFileSystemHelper>().GetTempFolderPath();
            string filePath = await FileHelper.Create(fileName, content, tempFolderPath);

            AttachmentViewModel attach = new AttachmentViewModel()
            {
                FileExt = Path.GetExtension(filePath).Replace(".", string.Empty),
                FileName = Path.GetFileName(filePath),
                LocalFilePath = filePath,

                IsLoading = true,
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                ViewModel.Attachments.Add(attach);
                ViewModel.HasAttachments = true;
            });

            await attach.UploadFileOnServer();

            attach.IsLoading = false;
        }

        private async void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData is null)
                return;

            AttachmentViewModel attachment = (AttachmentViewModel)e.ItemData;

            string overlook = Properties.Resources.Review;
            string delete = Properties.Resources.Delete;

            // The action sheet returns the text of the tapped button, which is compared with the
            // localized strings; Cancel matches neither branch, so nothing happens.
            string res = await DisplayActionSheet(Properties.Resources.Attachment, Properties.Resources.Cancel, null, overlook, delete);

            if (res == overlook)
            {
                // The extension is upper-cased so "jpg" and "JPG" choose the same viewer.
                switch (attachment.FileExt.ToUpper())
                {
                    case "JPG":
                    case "JPEG":
                    case "PNG":
                        ImageViewerPage imageViewerPage = new ImageViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
                        await Navigation.PushModalAsync(imageViewerPage.WithinNavigationPage());
                        break;
                    case "PDF":
                        PdfViewerPage pdfViewerPage = new PdfViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
                        await Navigation.PushModalAsync(pdfViewerPage.WithinNavigationPage());
                        break;
                    default:
                        // Other file types are handed to the file picker plugin as a JSON
                        // dictionary with FILEPATH and FILENAME keys.
                        var dictionaryParam = new Dictionary<string, string>();
                        dictionaryParam.Add("FILEPATH", attachment.LocalFilePath);
                        dictionaryParam.Add("FILENAME", attachment.FileName);
                        Plugin.FilePicker.CrossFilePicker.Current.OpenFile(JsonConvert.SerializeObject(dictionaryParam));
                        break;
                }
            }
            else if (res == delete)
            {
                // Only the list entry is removed, and HasAttachments is recomputed from the
                // remaining count.
                ViewModel.Attachments.Remove(attachment);
                ViewModel.HasAttachments = ViewModel.Attachments.Count > 0;
            }
        }
        #endregion

        public async void onAddTaskClicked(object sender, EventArgs e)
        {
            // The performer is checked before the text; each failed check shows a toast and
            // returns without submitting.
            if (ViewModel.Performer is null)
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.SpecifyPerformer, Acr.UserDialogs.ToastPosition.Bottom);
                return;
            }

            if (string.IsNullOrEmpty(resolutionEditor.Text))
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.SpecifyTask, Acr.UserDialogs.ToastPosition.Bottom);
                return;
            }

            // ExecuteWithLoading shows the AddingTask text while AddTaskNewScheme runs and passes
            // on its boolean result.
            bool result = await ViewModel.AddTaskNewScheme().ExecuteWithLoading(Properties.Resources.AddingTask);

            if (result)
            {
                // Subscribers are notified while the page is still on the modal stack.
                TaskAdded?.Invoke(this, new TaskEventArgs(ViewModel));
                await Navigation.PopModalAsync();
            }
            else
            {
                ApplicationBase.Current.ShowToast(Properties.Resources.ErrorWhileAddingTask, Acr.UserDialogs.ToastPosition.Bottom);
            }
        }

        #region Users

        private async void onChooseUserClick(object sender, EventArgs e)
        {
            ChooseUserPage chooseUserPage = new ChooseUserPage(ViewModel.AllUsers, Properties.Resources.SpecifyResponsible, Properties.Resources.ResponsibleEllipsis);
            // The performer is replaced only when a user comes back; a null choice keeps the
            // previous one.
            chooseUserPage.OnUserChoosed += (o, args) =>
            {
                if (args.CurrentUser != null)
                {
                    ViewModel.Performer = args.CurrentUser;
                }
            };
            await Navigation.PushAsync(chooseUserPage);
        }
        #endregion

        #region Dates
        private void onChooseDateClick(object sender, EventArgs e)
        {
            // The same tap opens the picker or, if it is already open, closes it.
            if (!dateTimePicker.IsOpen)
            {
                // DateTime.MinValue means no plan date has been chosen yet, so the picker starts
                // at the current time plus one day; otherwise it starts at the stored date.
                DateTime date = ViewModel.DatePlan == DateTime.MinValue
                    ? DateTime.Now.AddDays(1) : ViewModel.DatePlan;
                dateTimePicker.Date = date;
                dateTimePicker.IsOpen = true;
            }
            else dateTimePicker.IsOpen = false;
        }

        private void onDateSelected(object sender, DateSelectedEventArgs e)
        {
            // Only an actual selection writes DatePlan; opening and closing the picker leaves it
            // unchanged.
            ViewModel.DatePlan = e.Date;
        }

        #endregion

        #region CoExecutors

        private void onSpecifyCoExecutorsTapped(object sender, EventArgs e)
        {
            openCoExecutorsPage();
        }

        private void onCoExecutorsTapped(object sender, EventArgs e)
        {
            openCoExecutorsPage();
        }

        /// <summary>
        /// The current CoExecutors are passed in as the starting selection; a returned list
        /// replaces the collection and HasCoExecutors follows its count, while a null result leaves
        /// both unchanged.
        /// </summary>
        private async void openCoExecutorsPage()
        {
            ChooseUsersPageModified chooseUsersPage = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.CoExecutors, Properties.Resources.SpecifyCoExecutors, Properties.Resources.CoExecutorEllipsis);
            chooseUsersPage.OnUsersChoosed += (o, args) =>
            {
                if (args.SelectedItems != null)
                {
                    ViewModel.CoExecutors = args.SelectedItems;
                    ViewModel.HasCoExecutors = ViewModel.CoExecutors.Count > 0;
                }
            };
            await Navigation.PushAsync(chooseUsersPage);
        }
        #endregion

        #region Observers
        private void onSpecifyObserversTapped(object sender, EventArgs e)
        {
            openObserversPage();
        }

        private void onObserversTapped(object sender, EventArgs e)
        {
            openObserversPage();
        }
        private async void openObserversPage()
        {
            // Same flow as for co-executors, but against Observers and HasObservers.
            ChooseUsersPageModified chooseUsersPage = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Observers, Properties.Resources.Notify, Properties.Resources.NotifyEllipsis);
            chooseUsersPage.OnUsersChoosed += (o, args) =>
            {
                if (args.SelectedItems != null)
                {
                    ViewModel.Observers = args.SelectedItems;
                    ViewModel.HasObservers = ViewModel.Observers.Count > 0;
                }
            };
            await Navigation.PushAsync(chooseUsersPage);
        }

        #endregion

        private async void chooseCaseTapped(object sender, EventArgs e)
        {
            ChooseCasePage chooseCasePage = new ChooseCasePage();
            // The case is set only when a non-null case is returned.
            chooseCasePage.OnCaseChoosed += (o, args) =>
            {
                if (args.SelectedCase != null)
                {
                    ViewModel.Case = args.SelectedCase;
                }
            };
            await Navigation.PushAsync(chooseCasePage);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SmartManager.View
{
    using Common.CoreStandard;
    using Common.CoreStandard.Controls;
    using Common.CoreStandard.Helpers;
    using Plugin.CustomFilePicker.Abstractions;
    using Plugin.Media.Abstractions;
    using Properties;
    using Syncfusion.XForms.TabView;
    using SmartManager.Helpers;
    using SmartManager.ViewModel;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Device = Xamarin.Forms.Device;

    public partial class EditDocumentTaskAttachmentPage : EditDocumentTaskAttachmentPageXaml
    {
        ToolbarItem _doneBtn;
        ToolbarItem _attachmentMoreBtn;
        ToolbarItem _taskMoreBtn;
        ToolbarItem _detailsBtn;
        ToolbarItem _addSubtaskBtn;
        ToolbarItem _signatureBtn;

        private async void _signatureBtn_Clicked(object sender, EventArgs e)
        {
            // The result must contain a "MESSAGE" entry; without it the indexer throws when the
            // alert is built.
            Dictionary<string, object> parameters = await ViewModel.TaskSignCheck();
            await DisplayAlert(Resources.Message, parameters["MESSAGE"].ToString(), "OK");
        }

        public EditDocumentTaskAttachmentPage()
        {
            this.InitializeComponent();
            LogHelper.WriteToLog("Init Page");

            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);

            pdfViewerControl.Toolbar.Enabled = false;
            pdfViewerControl.IsVisible = false;
            AttLoadInfoLayout.IsVisible = false;

            tabView.SelectionChanged += tabView_SelectionChanged;
            tabView.Items.CollectionChanged += tabView_ItemsChanged;

            _doneBtn = new ToolbarItem { Text = Resources.Perform, Icon = "sm_done_toolbar.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _doneBtn.Priority = -1;
            _doneBtn.Clicked += onApproveTapped;

            _attachmentMoreBtn = new ToolbarItem { Text = Resources.More, Icon = "sm_more.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _attachmentMoreBtn.Priority = -1;
            _attachmentMoreBtn.Clicked += onAttachmentMoreTapped;

            _taskMoreBtn = new ToolbarItem { Text = Resources.More, Icon = "sm_more.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _taskMoreBtn.Priority = -1;

            _taskMoreBtn.Clicked += onTaskMoreTapped;

            _signatureBtn = new ToolbarItem { Text = "подпись", IconImageSource = "signature.png" };
            _signatureBtn.Clicked += _signatureBtn_Clicked;

            _detailsBtn = new ToolbarItem { Text = Resources.Details, Icon = "sm_detail_toolbar.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _detailsBtn.Priority = -1;

            _detailsBtn.Clicked += onDetailTapped;

            _addSubtaskBtn = new ToolbarItem { Text = Resources.AddSubtask, Icon = "subtasks.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _addSubtaskBtn.Priority = -1;

            _addSubtaskBtn.Clicked += onAddSubtaskTapped;

            // After a comment is added the list scrolls to the last one with animation.
            ViewModel.CommentAdded += (sender, args) =>
            {
                commentsListView.ScrollTo(ViewModel.Comments.LastOrDefault(), ScrollToPosition.End, true);
            };

            ViewModel.AttachmentAdded += (sender, args) =>
            {
                // Only the first attachment added creates the attachments tab; it goes back to
                // index 0, where the constructor removed it when the document had no original.
                if (ViewModel.Attachments.Count == 1)
                {
                    tabView.Items.Insert(0, attachmentTab);
                    tabView.VisibleHeaderCount = tabView.Items.Count;

                    // The task "more" button is dropped once attachments exist, unless details
                    // still need it.
                    if (ToolbarItems.Contains(_taskMoreBtn) && !needShowDetailsMore())
                        ToolbarItems.Remove(_taskMoreBtn);

                    openAttachment(ViewModel.Attachments[0]);
                }
            };

            ViewModel.StatusChanged += (sender, arg) =>
            {
                fillStatusButtons(arg.Data);
            };

            ViewModel.CoExecutorClicked += (sender, args) => onCoExecutorsTapped(sender, args);
            ViewModel.ObserverClicked += (sender, args) => onObserversTapped(sender, args);
        }

        public EditDocumentTaskAttachmentPage(DocumentViewModel vm, bool isSubTask = false) : this()
        {
            ViewModel.IsDocSubTask = isSubTask;

            ViewModel.Fill(vm);

            if (vm.HasSignature)
                ToolbarItems.Add(_signatureBtn);

            refreshDoneBtn(ViewModel.Status);

            if (vm.IsDocTextHtml && !ToolbarItems.Contains(_detailsBtn))
                ToolbarItems.Add(_detailsBtn);

            // Without an original the first tab is removed and no tab is opened here; loadDetails
            // opens the selected tab later.
            if (!vm.HasOrig)
            {
                tabView.Items.RemoveAt(0);

                tabView.VisibleHeaderCount = tabView.Items.Count;
                return;
            }

            var sTab = tabView.Items[tabView.SelectedIndex];
            onTabSelected(sTab.Title);
        }

        public EditDocumentTaskAttachmentPage(
            string arso,
            string keyValue,
            string kidCopy,
            bool isRelated = false) : this()
        {
            if (isRelated)
            {
                ViewModel.Title = Resources.RelatedDocument;
                ViewModel.IsRelated = true;
            }

            ViewModel.FillSavedDetails(arso, keyValue, kidCopy);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pending changes are saved whenever the page leaves the screen, including when
            // another page is pushed on top.
            if (ViewModel.IsChanged)
                ViewModel.Save();

            //WORKAROUND
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Toggling VisibleHeaderCount to one more than the tab count and back forces the
                // tab header to relayout on iOS; setting the same value once would not register as
                // a change.
                var visibleHeaderCount = tabView.Items.Count;
                tabView.VisibleHeaderCount = visibleHeaderCount + 1;
                tabView.VisibleHeaderCount = visibleHeaderCount;
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            LogHelper.WriteToLog("OnLoaded");

            refreshDoneBtn(ViewModel.Status);

            // The authentication subscription is added on the main thread each time the page
            // loads, so details reload after every later sign-in as well.
            Device.BeginInvokeOnMainThread(() =>
            {
                var app = (App)ApplicationBase.Current;
                app.AuthenticationCompleted += (sender, args) =>
                {
                    loadDetails();
                };
            });

            // Details are loaded at once only if sign-in and properties are already in place;
            // otherwise the authentication event does it.
            if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
                loadDetails();
        }

        void refreshDoneBtn(string status)
        {
            // Both handlers are detached before one is attached, so repeated calls never stack
            // handlers and a single tap never runs both approve and return-to-work.
            _doneBtn.Clicked -= onApproveTapped;
            _doneBtn.Clicked -= onReturnToWorkTapped;
            // Status "+" means the task is done, so the button offers return to work; every other
            // status, including null, offers perform.
            if (status == "+")
            {
                _doneBtn.Text = Resources.ReturnToWork;
                _doneBtn.Icon = "sm_undo_toolbar.png";
                _doneBtn.Clicked += onReturnToWorkTapped;
            }
            else
            {
                _doneBtn.Text = Resources.Perform;
                _doneBtn.Icon = "sm_done_toolbar.png";
                _doneBtn.Clicked += onApproveTapped;
            }
        }

        async void loadDetails()
        {
            await ViewModel.LoadDetails();

            // Scrolls to the last comment without animation so the newest comment is visible on
            // first load.
            if (ViewModel.Comments.Count > 0)
                commentsListView.ScrollTo(ViewModel.Comments[ViewModel.Comments.Count - 1], ScrollToPosition.MakeVisible, false);

            if (ViewModel.HasAttachments)
            {
                var attachment = ViewModel.Attachments[0];
                // The first attachment opens only when it is not a related document and is not
                // already the current one, so a reload does not reopen the file being shown.
                if (!attachment.IsRelated && (ViewModel.CurrentAttachment == null || ViewModel.CurrentAttachment.Id != attachment.Id))
                {
                    attachmentsListView.SelectedItem = attachment;
                    openAttachment(attachment);
                }

                // A single related attachment is never opened, so the loading flag is cleared here
                // or the indicator would stay on.
                if (ViewModel.Attachments.Count == 1 && attachment.IsRelated)
                    ViewModel.AttachmentLoadingRunning = false;
            }

            // Toolbar items are cleared and rebuilt from the selected tab, so the done button
            // reflects the status that was just loaded.
            ToolbarItems.Clear();

            refreshDoneBtn(ViewModel.Status);

            var tab = tabView.Items[tabView.SelectedIndex];
            onTabSelected(tab.Title);
        }

        async void addMedia()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    Resources.OfflineMode,
                    Resources.ToAddAttachmentYouNeedNetworkConn,
                    Resources.Ok);
                return;
            }

            var takePhoto = Resources.TakePhoto;
            var pickPhoto = Resources.PickPhoto;
            var takeVideo = Resources.TakeVideo;
            var pickVideo = Resources.PickVideo;

            var action = await DisplayActionSheet(
                Resources.AttachMediaFile,
                Resources.Cancel,
                null,
                takePhoto,
                takeVideo,
                pickPhoto,
                pickVideo);

            var photoSize = PhotoSize.Large;
            const int compQuality = 90;
            MediaFile file = null;

            // Photos are taken large at 90% quality; a cancelled sheet or picker leaves file null,
            // and attachMediaFile ignores a null file or a file with an empty path.
            if (action == pickPhoto)
                file = await Tools.CameraService.PickPhotoAsync(new PickMediaOptions { PhotoSize = photoSize, CompressionQuality = compQuality });
            else if (action == takePhoto)
                file = await Tools.CameraService.TakePhotoAsync(new StoreCameraMediaOptions { AllowCropping = true, DefaultCamera = CameraDevice.Rear, PhotoSize = photoSize, CompressionQuality = compQuality });
            else if (action == pickVideo)
                file = await Tools.CameraService.PickVideoAsync();
            else if (action == takeVideo)
                file = await Tools.CameraService.TakeVideoAsync(new StoreVideoOptions());

            attachMediaFile(file);
        }

        public void onAddImageClicked(object sender, EventArgs e)
        {
            addMedia();
        }

        void attachMediaFile(MediaFile mediaFile)
        {
            if (string.IsNullOrEmpty(mediaFile?.Path)) return;

            ViewModel.AddAttachment(mediaFile.Path);
        }

        public void onAddContentClicked(object sender, EventArgs e)
        {
            addContent();
        }

        async void addContent()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    Resources.OfflineMode,
                    Resources.ToAddAttachmentYouNeedNetworkConn,
                    Resources.Ok);
                return;
            }

            // A null result means the user cancelled the picker, so nothing is added.
            var fileData = await AttachmentHelper.PickFileAsync();
            if (fileData == null)
                return;

            ViewModel.AddAttachment(fileData);
        }

        public async void onAddAttachmentClicked(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    Resources.OfflineMode,
                    Resources.ToAddAttachmentYouNeedNetworkConn,
                    Resources.Ok);
                return;
            }

            var actions = new List<string>{
                    Resources.AddAttachment,
                    Resources.TakePhoto,
                    Resources.TakeVideo,
                    Resources.PickPhoto,
                    Resources.PickVideo
                };

            var action = await DisplayActionSheet(
                Resources.AttachMediaFile,
                Resources.Cancel,
                null,
                actions.ToArray());

            // Choosing the file option hands off to addContent, which checks the network again on
            // its own.
            if (action == Resources.AddAttachment)
            {
                addContent();
                return;
            }

            var mediaFile = await AttachmentHelper.PickMediaFileAsync(action);
            attachMediaFile(mediaFile);
        }

        async void openAttachment(AttachmentViewModel attachment)
        {
            // Without sign-in, opening an attachment does nothing and shows no message.
            if (!Settings.IsAutenticated)
                return;

            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    Resources.OfflineMode,
                    Resources.ToOpenAttachmentYouNeedNetworkConn,
                    Resources.Ok);
                return;
            }

            // On Android the highlight moves from the previous current attachment to the new one
            // before loading starts.
            if (Device.RuntimePlatform == Device.Android)
            {
                ViewModel.CurrentAttachment?.SetStyle(false);
                attachment.SetStyle(true);
            }

            ViewModel.CurrentAttachment = attachment;

            // The size limit is in megabytes and falls back to 2 when the setting is zero or
            // negative; with the fallback, files above 2 * 1024 * 1024 = 2097152 bytes are not
            // shown.
            decimal limit = Settings.Properties.FwLimit > 0 ? Settings.Properties.FwLimit : 2;
            string itVersion = Settings.Properties.ItVersion;
            // The size limit applies only when the server version is empty or compares at least
            // "2021.05" after compaction; older versions always try to load the file.
            bool isItahuVersionValid = string.IsNullOrEmpty(itVersion) || itVersion.StringToCompactedVersion() >= "2021.05".StringToCompactedVersion();

            if (isItahuVersionValid && attachment.FileSize > limit * 1024 * 1024)
            {
                // The loading flag is raised briefly and cleared, so the indicator flickers and
                // ends off before the too-large message is shown.
                ViewModel.AttachmentLoadingRunning = true;
                await Task.Delay(100);
                ViewModel.AttachmentLoadingRunning = false;
                pdfViewerControl.IsVisible = false;
                pdfViewerControl.Unload();
                AttLoadInfoLabel.Text = Resources.FileIsTooLarge;
                AttLoadInfoLayout.IsVisible = true;
                return;
            }

            await ViewModel.OpenAttachmentPdf(attachment);

            string path = string.Empty;
            // A PDF attachment is shown from its own local file, and any other type only if a
            // converted PDF copy exists; otherwise path stays empty and the unavailable message is
            // shown.
            if (attachment.FileExt.ToUpper() == "PDF")
                path = attachment.LocalFilePath;
            else if (attachment.HasPdf)
                path = attachment.LocalPdfFilePath;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    var data = await FileHelper.GetFileData(path);
                    // The stream is disposed as soon as LoadDocument returns, so the viewer must
                    // have read what it needs by then.
                    using (var fs = new MemoryStream(data))
                    {
                        AttLoadInfoLayout.IsVisible = false;
                        pdfViewerControl.IsVisible = true;
                        pdfViewerControl.LoadDocument(fs);
                        return;
                    }
                }
                catch (Exception exc)
                {
                    AttLoadInfoLabel.Text = Resources.FileNotAvailableForViewing;
                    AttLoadInfoLayout.IsVisible = true;
                    Console.WriteLine(exc);
                    return;
                }
                finally
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        ViewModel.CurrentAttachment?.SetStyle(false);
                        attachment.SetStyle(true);
                    }
                    attachmentsListView.SelectedItem = attachment;
                    ViewModel.CurrentAttachment = attachment;
                }
            }

            pdfViewerControl.IsVisible = false;
            pdfViewerControl.Unload();
            AttLoadInfoLabel.Text = Resources.FileNotAvailableForViewing;
            AttLoadInfoLayout.IsVisible = true;

            if (Device.RuntimePlatform == Device.Android)
            {
                ViewModel.CurrentAttachment?.SetStyle(false);
                attachment.SetStyle(true);
            }

            attachmentsListView.SelectedItem = attachment;
            ViewModel.CurrentAttachment = attachment;
        }

        private void onAttachmentTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item is ignored so the cast below never runs on null.
            if (e.Item == null)
                return;

            openAttachment((AttachmentViewModel)e.Item);
        }

        public async void onRelatedDocumentClicked(object sender, EventArgs e)
        {
            // The related document opens on a new instance of this page, marked as related, using
            // the stored keys.
            await Navigation.PushAsync(new EditDocumentTaskAttachmentPage(ViewModel.RelArso, ViewModel.RelKeyValue, ViewModel.RelKidCopy, true));
        }

        async void onChooseUserClick(object sender, EventArgs e)
        {

            var chUser = new Common.CoreStandard.View.ChooseUserPage(ViewModel.AllUsers, Resources.SpecifyResponsible, Resources.ResponsibleEllipsis);
            chUser.OnUserChoosed += (o, args) =>
            {
                // A closed chooser with no user leaves the current performer unchanged.
                if (args.CurrentUser != null)
                {
                    ViewModel.Performer = args.CurrentUser;
                }
            };
            await Navigation.PushAsync(chUser);
        }

        void onChooseDateClick(object sender, EventArgs e)
        {
            // The same button opens the picker and closes it if it is already open.
            if (!dateTimePicker.IsOpen)
            {
                var planDate = ViewModel.DatePlan;
                // An unset plan date appears as DateTime.MinValue, so the picker starts at
                // tomorrow instead; the plan date is set only when a date is selected.
                var dt = ViewModel.DatePlan == DateTime.MinValue ? DateTime.Now.AddDays(1) : ViewModel.DatePlan;
                dateTimePicker.Date = dt;
                dateTimePicker.IsOpen = true;
            }
            else
            {
                dateTimePicker.IsOpen = false;
            }
        }

        void onDateSelected(object sender, DateSelectedEventArgs e)
        {
            ViewModel.DatePlan = e.Date;
        }

        private void onSpecifyCoExecutorsTapped(object sender, EventArgs e)
        {
            openCoExecutorsPage();
        }

        private void onCoExecutorsTapped(object sender, System.EventArgs e)
        {
            openCoExecutorsPage();
        }
    }
}

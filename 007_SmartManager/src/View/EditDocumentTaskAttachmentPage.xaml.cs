/*
 * Shows one document or task on a tabbed page: an attachment tab with a PDF viewer and attachment
 * list, a details tab with subtasks, and a discussion tab with comments. The toolbar items are
 * built once in the constructor, and onTabSelected adds or removes them each time the selected tab
 * or the tab list changes. Data comes from the view model: loadDetails pulls it, opens the first
 * attachment and rebuilds the toolbar. Approve, reject, return-to-work and other moves call the
 * view model, then meet in onDocumentMoved, which closes the page, shows the error log or reloads
 * details. Pages for users, dates, reasons, cases and subtasks are pushed on top, and their events
 * write the results back into the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Acr.UserDialogs;
using Common;
using Common.CoreStandard.Converters;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon;
using MimeTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CustomFilePicker;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using SmartManager;
using SmartManager.Controls;
using SmartManager.Enums;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.Tools;
using SmartManager.View.Base;
using Syncfusion.SfKanban.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using static Common.CoreStandard.Helpers.Extensions;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace SmartManager.View
{
    using Common.CoreStandard;
    using Common.CoreStandard.Controls;
    using Common.CoreStandard.Helpers;
    using Plugin.CustomFilePicker.Abstractions;
    using Plugin.Media.Abstractions;
    using Properties;
    using AppResources = SmartManager.Properties.Resources;
    using Syncfusion.XForms.TabView;
    using SmartManager.Helpers;
    using AttachmentHelper = SmartManager.Helpers.AttachmentHelper;
    using Settings = SmartManager.Helpers.Settings;
    using SmartManager.ViewModel;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Device = Xamarin.Forms.Device;
    using VisualElement = Xamarin.Forms.VisualElement;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDocumentTaskAttachmentPage : EditDocumentTaskAttachmentPageXaml
    {
        /// <summary>
        /// These toolbar items are created once and kept for the page's life. They are never
        /// rebuilt: onTabSelected and loadDetails only add, insert or remove them from
        /// ToolbarItems, so each handler is attached exactly once.
        /// </summary>
        ToolbarItem _doneBtn;
        ToolbarItem _attachmentMoreBtn;
        ToolbarItem _taskMoreBtn;
        ToolbarItem _detailsBtn;
        ToolbarItem _addSubtaskBtn;
        ToolbarItem _signatureBtn;

        /// <summary>
        /// TaskSignCheck returns a dictionary, and only its "MESSAGE" entry is shown to the user as
        /// the alert text.
        /// </summary>
        private async void _signatureBtn_Clicked(object sender, EventArgs e)
        {
            Dictionary<string, object> parameters = await ViewModel.TaskSignCheck();
            await DisplayAlert(AppResources.Message, parameters["MESSAGE"].ToString(), "OK");
        }

        /// <summary>
        /// Builds the page and its fixed toolbar items, then wires view-model events. Filling the
        /// view model is left to the other constructors, which chain to this one.
        /// </summary>
        public EditDocumentTaskAttachmentPage()
        {
            this.InitializeComponent();
            LogHelper.WriteToLog("Init Page");

            // Large titles are turned off and the safe area is used on iOS.
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);

            // The viewer stays hidden, with its built-in toolbar off, and the info panel stays
            // hidden until openAttachment decides which one to show.
            pdfViewerControl.Toolbar.Enabled = false;
            pdfViewerControl.IsVisible = false;
            AttLoadInfoLayout.IsVisible = false;

            // The template gets a reference back to this page so the tiles it builds can reach
            // page handlers such as onRelatedDocumentClicked.
            attachmentsListView.ItemTemplate = new DataTemplate(new AttachmentItemTemplate { root = this }.LoadDataTemplate);

            // Selection changes and item inserts or removals both lead to onTabSelected, so the
            // toolbar follows whichever tab ends up selected.
            tabView.SelectionChanged += tabView_SelectionChanged;
            tabView.Items.CollectionChanged += tabView_ItemsChanged;

            // On iOS every toolbar item except the signature button gets priority -1.
            _doneBtn = new ToolbarItem { Text = AppResources.Perform, Icon = "sm_done_toolbar.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _doneBtn.Priority = -1;
            _doneBtn.Clicked += onApproveTapped;

            _attachmentMoreBtn = new ToolbarItem { Text = AppResources.More, Icon = "sm_more.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _attachmentMoreBtn.Priority = -1;
            _attachmentMoreBtn.Clicked += onAttachmentMoreTapped;

            _taskMoreBtn = new ToolbarItem { Text = AppResources.More, Icon = "sm_more.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _taskMoreBtn.Priority = -1;

            _taskMoreBtn.Clicked += onTaskMoreTapped;

            // The signature button is only placed on the toolbar when the document reports a
            // signature, either in the view-model constructor or by onTabSelected.
            _signatureBtn = new ToolbarItem { Text = "подпись", IconImageSource = "signature.png" };
            _signatureBtn.Clicked += _signatureBtn_Clicked;

            _detailsBtn = new ToolbarItem { Text = AppResources.Details, Icon = "sm_detail_toolbar.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _detailsBtn.Priority = -1;

            _detailsBtn.Clicked += onDetailTapped;

            _addSubtaskBtn = new ToolbarItem { Text = AppResources.AddSubtask, Icon = "subtasks.png" };
            if (Device.RuntimePlatform == Device.iOS)
                _addSubtaskBtn.Priority = -1;

            _addSubtaskBtn.Clicked += onAddSubtaskTapped;

            // Each new comment scrolls the discussion list to its end.
            ViewModel.CommentAdded += (sender, args) =>
            {
                commentsListView.ScrollTo(ViewModel.Comments.LastOrDefault(), ScrollToPosition.End, true);
            };

            ViewModel.AttachmentAdded += (sender, args) =>
            {
                // A count of exactly one means the first attachment was just added. The attachment
                // tab may have been removed when the document had no original, so it is put back
                // at index 0. Later attachments leave the tabs as they are.
                if (ViewModel.Attachments.Count == 1)
                {
                    tabView.Items.Insert(0, attachmentTab);
                    tabView.VisibleHeaderCount = tabView.Items.Count;

                    // With an attachment now present, the details "more" menu may have nothing
                    // left to offer, so it is removed when needShowDetailsMore says so.
                    if (ToolbarItems.Contains(_taskMoreBtn) && !needShowDetailsMore())
                        ToolbarItems.Remove(_taskMoreBtn);

                    openAttachment(ViewModel.Attachments[0]);
                }
            };

            // The new status string chooses which approve or reject buttons are highlighted (see
            // fillStatusButtons).
            ViewModel.StatusChanged += (sender, arg) =>
            {
                fillStatusButtons(arg.Data);
            };

            ViewModel.CoExecutorClicked += (sender, args) => onCoExecutorsTapped(sender, args);
            ViewModel.ObserverClicked += (sender, args) => onObserversTapped(sender, args);
        }

        /// <summary>
        /// Only runs InitializeComponent and stores the flag. None of the toolbar items, tab
        /// handlers or view-model events set up by the parameterless constructor are created here.
        /// </summary>
        public EditDocumentTaskAttachmentPage(bool isDocument)
        {
            InitializeComponent();
            IsDocument = isDocument;
        }

        public bool IsDocument { get; set; }

        /// <summary>
        /// Opens an existing document or subtask from its view model. isSubTask is stored before
        /// Fill so that filling can already see it.
        /// </summary>
        public EditDocumentTaskAttachmentPage(DocumentViewModel vm, bool isSubTask = false) : this()
        {
            ViewModel.IsDocSubTask = isSubTask;

            ViewModel.Fill(vm);

            // The signature button is added before the done button is set up. onTabSelected later
            // inserts it at index 0 if it is missing.
            if (vm.HasSignature)
                ToolbarItems.Add(_signatureBtn);

            refreshDoneBtn(ViewModel.Status);

            if (vm.IsDocTextHtml && !ToolbarItems.Contains(_detailsBtn))
                ToolbarItems.Add(_detailsBtn);

            // With no original there is nothing to view, so the first tab (the attachment tab) is
            // removed. The removal raises CollectionChanged, so tabView_ItemsChanged still runs
            // onTabSelected before this early return.
            if (!vm.HasOrig)
            {
                tabView.Items.RemoveAt(0);

                tabView.VisibleHeaderCount = tabView.Items.Count;
                return;
            }

            // Sets the toolbar up for whichever tab is selected at start.
            var sTab = tabView.Items[tabView.SelectedIndex];
            onTabSelected(sTab.Title);
        }

        /// <summary>
        /// Opens a document by its stored keys. When isRelated is true, the title and flag mark it
        /// as a related document opened from another one.
        /// </summary>
        public EditDocumentTaskAttachmentPage(
            string arso,
            string keyValue,
            string kidCopy,
            bool isRelated = false) : this()
        {
            if (isRelated)
            {
                ViewModel.Title = AppResources.RelatedDocument;
                ViewModel.IsRelated = true;
            }

            ViewModel.FillSavedDetails(arso, keyValue, kidCopy);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // While the page is shown, details reload after every later sign-in as well.
            var app = (App)ApplicationBase.Current;
            // Removing before adding keeps exactly one subscription when the page appears again
            // without having disappeared.
            app.AuthenticationCompleted -= onAuthenticationCompleted;
            app.AuthenticationCompleted += onAuthenticationCompleted;
        }

        protected override void OnDisappearing()
        {
            // Detaches from the app event so a hidden page does not reload. Any pending edits are
            // saved as the page leaves.
            base.OnDisappearing();
            ((App)ApplicationBase.Current).AuthenticationCompleted -= onAuthenticationCompleted;

            if (ViewModel.IsChanged)
                ViewModel.Save();

            //WORKAROUND
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Sets the header count to one more than the number of tabs and then straight
                // back, so the tab view gets two changes while the final value stays equal to the
                // tab count.
                var visibleHeaderCount = tabView.Items.Count;
                tabView.VisibleHeaderCount = visibleHeaderCount + 1;
                tabView.VisibleHeaderCount = visibleHeaderCount;
            }
        }

        /// <summary>
        /// The done button is refreshed each time the page loads. Details load now only if sign-in
        /// and properties are both ready; otherwise onAuthenticationCompleted loads them later.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            LogHelper.WriteToLog("OnLoaded");

            refreshDoneBtn(ViewModel.Status);

            if (Settings.IsAutenticated && Settings.IsPropertiesLoaded)
                loadDetails();
        }

        private void onAuthenticationCompleted(object sender, EventArgs args)
        {
            loadDetails();
        }

        /// <summary>
        /// Both possible handlers are detached first, so after each call exactly one is attached.
        /// Status "+" turns the button into return-to-work; any other status, including empty or
        /// null, makes it the perform (approve) button.
        /// </summary>
        void refreshDoneBtn(string status)
        {
            _doneBtn.Clicked -= onApproveTapped;
            _doneBtn.Clicked -= onReturnToWorkTapped;
            if (status == "+")
            {
                _doneBtn.Text = AppResources.ReturnToWork;
                _doneBtn.Icon = "sm_undo_toolbar.png";
                _doneBtn.Clicked += onReturnToWorkTapped;
            }
            else
            {
                _doneBtn.Text = AppResources.Perform;
                _doneBtn.Icon = "sm_done_toolbar.png";
                _doneBtn.Clicked += onApproveTapped;
            }
        }

        /// <summary>
        /// Refreshes everything after the view model reloads. It scrolls to the last comment, opens
        /// the first attachment, then rebuilds the toolbar from nothing. It is async void, so
        /// callers do not wait for it.
        /// </summary>
        async void loadDetails()
        {
            await ViewModel.LoadDetails();

            if (ViewModel.Comments.Count > 0)
                commentsListView.ScrollTo(ViewModel.Comments[ViewModel.Comments.Count - 1], ScrollToPosition.MakeVisible, false);

            if (ViewModel.HasAttachments)
            {
                var attachment = ViewModel.Attachments[0];
                // The first attachment is opened only if it is not related and not already the
                // current one. This avoids reloading the viewer for the same file on every
                // refresh.
                if (!attachment.IsRelated && (ViewModel.CurrentAttachment == null || ViewModel.CurrentAttachment.Id != attachment.Id))
                {
                    attachmentsListView.SelectedItem = attachment;
                    openAttachment(attachment);
                }

                // A single related attachment is never opened here, so the loading indicator is
                // switched off by hand.
                if (ViewModel.Attachments.Count == 1 && attachment.IsRelated)
                    ViewModel.AttachmentLoadingRunning = false;
            }

            // Clearing drops every toolbar item, the signature button included. refreshDoneBtn and
            // onTabSelected then add back only what the selected tab and status allow.
            ToolbarItems.Clear();

            refreshDoneBtn(ViewModel.Status);

            var tab = tabView.Items[tabView.SelectedIndex];
            onTabSelected(tab.Title);
        }

        /// <summary>
        /// Offers camera or gallery for photo or video and attaches the result. Cancel, or any
        /// other answer, matches no branch, so file stays null and attachMediaFile returns without
        /// changes.
        /// </summary>
        async void addMedia()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    AppResources.OfflineMode,
                    AppResources.ToAddAttachmentYouNeedNetworkConn,
                    AppResources.Ok);
                return;
            }

            var takePhoto = AppResources.TakePhoto;
            var pickPhoto = AppResources.PickPhoto;
            var takeVideo = AppResources.TakeVideo;
            var pickVideo = AppResources.PickVideo;

            var action = await DisplayActionSheet(
                AppResources.AttachMediaFile,
                AppResources.Cancel,
                null,
                takePhoto,
                takeVideo,
                pickPhoto,
                pickVideo);

            // Photos are taken or picked at large size with compression quality 90. Videos use
            // default options.
            var photoSize = PhotoSize.Large;
            const int compQuality = 90;
            MediaFile file = null;

            if (action == pickPhoto)
                file = await CameraService.PickPhotoAsync(new PickMediaOptions { PhotoSize = photoSize, CompressionQuality = compQuality });
            else if (action == takePhoto)
                file = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions { AllowCropping = true, DefaultCamera = CameraDevice.Rear, PhotoSize = photoSize, CompressionQuality = compQuality });
            else if (action == pickVideo)
                file = await CameraService.PickVideoAsync();
            else if (action == takeVideo)
                file = await CameraService.TakeVideoAsync(new StoreVideoOptions());

            attachMediaFile(file);
        }

        public void onAddImageClicked(object sender, EventArgs e)
        {
            addMedia();
        }

        void attachMediaFile(MediaFile mediaFile)
        {
            // A null file or an empty path means nothing was captured or picked, so nothing is
            // attached.
            if (string.IsNullOrEmpty(mediaFile?.Path)) return;

            ViewModel.AddAttachment(mediaFile.Path);
        }

        public void onAddContentClicked(object sender, EventArgs e)
        {
            addContent();
        }

        /// <summary>
        /// Files other than media come from AttachmentHelper.PickFileAsync. A null result means the
        /// user backed out.
        /// </summary>
        async void addContent()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    AppResources.OfflineMode,
                    AppResources.ToAddAttachmentYouNeedNetworkConn,
                    AppResources.Ok);
                return;
            }

            var fileData = await AttachmentHelper.PickFileAsync();
            if (fileData == null)
                return;

            ViewModel.AddAttachment(fileData);
        }

        /// <summary>
        /// A single menu for every way to add an attachment. The file-picker choice goes to
        /// addContent; any other answer, cancel included, is passed to PickMediaFileAsync as its
        /// label, and a null or empty result is ignored by attachMediaFile.
        /// </summary>
        public async void onAddAttachmentClicked(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    AppResources.OfflineMode,
                    AppResources.ToAddAttachmentYouNeedNetworkConn,
                    AppResources.Ok);
                return;
            }

            var actions = new List<string>{
                    AppResources.AddAttachment,
                    AppResources.TakePhoto,
                    AppResources.TakeVideo,
                    AppResources.PickPhoto,
                    AppResources.PickVideo
                };

            var action = await DisplayActionSheet(
                AppResources.AttachMediaFile,
                AppResources.Cancel,
                null,
                actions.ToArray());

            if (action == AppResources.AddAttachment)
            {
                addContent();
                return;
            }

            var mediaFile = await AttachmentHelper.PickMediaFileAsync(action);
            attachMediaFile(mediaFile);
        }

        /// <summary>
        /// Shows an attachment in the PDF viewer, or else the info panel with a message. Order:
        /// sign-in and network checks, a size limit, download or conversion by the view model, then
        /// loading the PDF bytes. The attachment is always recorded as current, even when it cannot
        /// be shown.
        /// </summary>
        async void openAttachment(AttachmentViewModel attachment)
        {
            if (!Settings.IsAutenticated)
                return;

            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(
                    AppResources.OfflineMode,
                    AppResources.ToOpenAttachmentYouNeedNetworkConn,
                    AppResources.Ok);
                return;
            }

            // On Android the selection look is drawn by hand: the previous current attachment is
            // unstyled and the new one styled. The same step is repeated on each exit path further
            // down.
            if (Device.RuntimePlatform == Device.Android)
            {
                ViewModel.CurrentAttachment?.SetStyle(false);
                attachment.SetStyle(true);
            }

            ViewModel.CurrentAttachment = attachment;

            // FwLimit is treated as megabytes, with 2 used when it is zero or negative. Example:
            // FwLimit 0 gives 2 * 1024 * 1024 = 2,097,152 bytes, so a 3,000,000-byte file is
            // refused.
            decimal limit = Settings.Properties.FwLimit > 0 ? Settings.Properties.FwLimit : 2;
            string itVersion = Settings.Properties.ItVersion;
            // An empty ItVersion counts as valid. Otherwise the compacted version must be at least
            // that of "2021.05", and the size limit only applies when this holds.
            bool isItahuVersionValid = string.IsNullOrEmpty(itVersion) || itVersion.StringToCompactedVersion() >= "2021.05".StringToCompactedVersion();

            if (isItahuVersionValid && attachment.FileSize > limit * 1024 * 1024)
            {
                // The loading flag is set briefly and then cleared, with a 100 ms pause, before
                // the viewer is unloaded and the too-large message is shown.
                ViewModel.AttachmentLoadingRunning = true;
                await Task.Delay(100);
                ViewModel.AttachmentLoadingRunning = false;
                pdfViewerControl.IsVisible = false;
                pdfViewerControl.Unload();
                AttLoadInfoLabel.Text = AppResources.FileIsTooLarge;
                AttLoadInfoLayout.IsVisible = true;
                return;
            }

            // The view model has to finish downloading or converting first, because the paths
            // checked next are only filled in by that step.
            await ViewModel.OpenAttachmentPdf(attachment);

            string path = string.Empty;
            // A PDF attachment is shown from its own local file. Other types need a converted PDF
            // (HasPdf). If neither applies, path stays empty and the code falls through to the
            // not-available message.
            if (attachment.FileExt.ToUpper() == "PDF")
                path = attachment.LocalFilePath;
            else if (attachment.HasPdf)
                path = attachment.LocalPdfFilePath;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // The bytes are read in full and loaded from a memory stream. A failure to
                    // read or parse them is caught below and shown as not available.
                    var data = await FileHelper.GetFileData(path);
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
                    AttLoadInfoLabel.Text = AppResources.FileNotAvailableForViewing;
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

            // Reached only when there is no viewable path. The viewer is unloaded so an earlier
            // document is not left on screen.
            pdfViewerControl.IsVisible = false;
            pdfViewerControl.Unload();
            AttLoadInfoLabel.Text = AppResources.FileNotAvailableForViewing;
            AttLoadInfoLayout.IsVisible = true;

            if (Device.RuntimePlatform == Device.Android)
            {
                ViewModel.CurrentAttachment?.SetStyle(false);
                attachment.SetStyle(true);
            }

            attachmentsListView.SelectedItem = attachment;
            ViewModel.CurrentAttachment = attachment;
        }

        /// <summary>
        /// Taps on empty space, with no item data, are ignored.
        /// </summary>
        private void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData == null)
                return;

            openAttachment((AttachmentViewModel)e.ItemData);
        }

        public async void onRelatedDocumentClicked(object sender, EventArgs e)
        {
            // An attachment's tile (AttachmentItemTemplate) opens that attachment, as the list's tap does.
            if ((sender as BindableObject)?.BindingContext is AttachmentViewModel attachment && !attachment.IsRelated)
            {
                openAttachment(attachment);
                return;
            }
            // Any other sender opens the view model's related document as a new page built from
            // its saved keys, with isRelated set to true.
            await Navigation.PushAsync(new EditDocumentTaskAttachmentPage(ViewModel.RelArso, ViewModel.RelKeyValue, ViewModel.RelKidCopy, true));
        }

        async void onChooseUserClick(object sender, EventArgs e)
        {

            var chUser = new Common.CoreStandard.View.ChooseUserPage(ViewModel.AllUsers, AppResources.SpecifyResponsible, AppResources.ResponsibleEllipsis);
            // A null user means nothing was chosen, and the current performer is kept.
            chUser.OnUserChoosed += (o, args) =>
            {
                if (args.CurrentUser != null)
                {
                    ViewModel.Performer = args.CurrentUser;
                }
            };
            await Navigation.PushAsync(chUser);
        }

        /// <summary>
        /// The same button opens and closes the picker. An unset plan date (DateTime.MinValue)
        /// starts the picker at this time tomorrow.
        /// </summary>
        void onChooseDateClick(object sender, EventArgs e)
        {
            if (!dateTimePicker.IsOpen)
            {
                var planDate = ViewModel.DatePlan;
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

        /// <summary>
        /// Both co-executor entry points come here. The chooser starts from the current
        /// co-executors and, on confirm, replaces them with a new collection and recomputes
        /// HasCoExecutors. A null selection leaves things as they were.
        /// </summary>
        private async void openCoExecutorsPage()
        {
            var page = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.CoExecutors, Properties.Resources.SpecifyCoExecutors, Properties.Resources.CoExecutorEllipsis);

            page.OnUsersChoosed += (o, args) =>
            {
                if (args.SelectedItems != null)
                {
                    ViewModel.CoExecutors = new ObservableCollectionFast<User>(args.SelectedItems);
                    ViewModel.HasCoExecutors = ViewModel.CoExecutors.Count > 0;
                }
            };

            await Navigation.PushAsync(page);
        }

        private void onSpecifyObserversTapped(object sender, EventArgs e)
        {
            openObserversPage();
        }

        private void onObserversTapped(object sender, EventArgs e)
        {
            openObserversPage();
        }

        /// <summary>
        /// Same flow as the co-executor chooser, but the selected list is assigned directly as the
        /// observers.
        /// </summary>
        private async void openObserversPage()
        {
            var page = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Observers, Properties.Resources.Notify, Properties.Resources.NotifyEllipsis);

            page.OnUsersChoosed += (o, args) =>
            {
                if (args.SelectedItems != null)
                {
                    ViewModel.Observers = args.SelectedItems;
                    ViewModel.HasObservers = ViewModel.Observers.Count > 0;
                }
            };

            await Navigation.PushAsync(page);
        }

        private void onSubTaskTapped(object sender, ItemTappedEventArgs e)
        {
            // Group headers share the list with the subtasks and open nothing.
            if (!(e.Item is SubtaskViewModel subtaskVM))
                return;

            // The kind of page depends on the subtask. A plain task (not generated and with no
            // Arso) or status "?" opens a task editor: the forced-BPM editor when ExternalSource
            // compares equal to "C", otherwise EditTaskPage. Everything else opens another page of
            // this type.
            var subtask = subtaskVM.AllInfo;
            var documentViewModel = new DocumentViewModel(subtask);
            ContentPage page;

            if ((!documentViewModel.IsGenerate && string.IsNullOrEmpty(documentViewModel.Arso)) || documentViewModel.Status == "?") {
                
                if(!string.IsNullOrEmpty(documentViewModel.ExternalSource) && documentViewModel.ExternalSource.CompareEx("C")){

                    page = new ForceBPMTaskEditPage(documentViewModel, true);

                } else {

                    page = new EditTaskPage(documentViewModel, true);
                }
               
            }
            else {
                page = new EditDocumentTaskAttachmentPage(documentViewModel, true);
            }
            

            // Only task editors report back. Their change, delete and execute events update this
            // page's subtask list and refresh it. A nested document page raises none of these
            // here.
            if (page is EditTaskPageBase editPage) {
                editPage.ViewModel.TaskChanged += async (obj, args) => {
                    var subtaskData = (EditTaskViewModel)obj;
                    ViewModel.UpdateSubtask(subtaskData);
                    await Task.Delay(200); //Время на анимацию клавиатуры, чтобы при обновлении списка задач она не заезжала за списоок
                    tasksListView.UpdateView?.Invoke();
                };

                editPage.ViewModel.TaskDeleted += async (o, args) => {
                    ViewModel.DeleteSubtask(args.Data);
                    await Task.Delay(200); //Время на анимацию клавиатуры, чтобы при обновлении списка задач она не заезжала за списоок
                    tasksListView.UpdateView?.Invoke();
                };
                editPage.TaskExecuted += async (s, args) => {
                    var subtaskData = (EditTaskViewModel)s;
                    ViewModel.UpdateSubtask(subtaskData);
                    await Task.Delay(200); //Время на анимацию клавиатуры, чтобы при обновлении списка задач она не заезжала за списоок
                    tasksListView.UpdateView?.Invoke();
                };
            }

            // The push is not awaited, so the handler returns before navigation ends.
            Navigation.PushAsync(page);
        }

        private async void onReturnToWorkTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToReturnTaskToWorkYouNeedNetwork, Properties.Resources.Ok);
                return;
            }

            // ExecuteWithLoading shows the loading text while the call runs. Its result goes to
            // the shared move handling.
            var moveResult = await ViewModel.TaskToWork().ExecuteWithLoading(SmartManager.Properties.Resources.ToWork);
            onDocumentMoved(moveResult);
        }

        /// <summary>
        /// The tapped button is highlighted while the reason page is open. Cancel clears the
        /// highlight, and a given reason starts the rejection.
        /// </summary>
        private async void onRejectTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToRejectTaskYouNeedNetworkConnect, Properties.Resources.Ok);
                return;
            }

            selectButton(sender);

            var page = new ReasonPage(Properties.Resources.EnterReasonForDocumentRejection, SmartManager.Properties.Resources.SpecifyReason);
            page.AddCancelButton(null, null, (o, args) => {
                selectButton(null);
            });

            page.OnReasonAdded += (o, args) => rejectDocument(args.Reason);

            await Navigation.PushModalAsync(page.WithinNavigationPage(false));
        }

        private async void rejectDocument(object reason)
        {
            // The reason arrives as object and is cast to string, so it must be a string or null.
            string rejectReason = (string)reason;

            UserDialogs.Instance.ShowLoading(Properties.Resources.DocumentRejecting);
            var moveResult = await ViewModel.RejectDocument(rejectReason);
            UserDialogs.Instance.HideLoading();

            onDocumentMoved(moveResult);
        }

        /// <summary>
        /// Approval asks for a result text only when the view model needs a comment. Otherwise it
        /// approves straight away with an empty comment.
        /// </summary>
        private async void onApproveTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToApproveTaskYouNeedNetworkConnect, Properties.Resources.Ok);
                return;
            }

            selectButton(sender);

            if (ViewModel.NeedComment)
            {
                var page = new ReasonPage(Properties.Resources.Result, SmartManager.Properties.Resources.SpecifyResult);
                page.AddCancelButton(null, null, (o, args) => {
                    selectButton(null);
                });
                page.OnReasonAdded += (o, args) => approveDocument(args.Reason);

                await Navigation.PushModalAsync(page.WithinNavigationPage(false));
            }
            else
                approveDocument(string.Empty);
        }

        /// <summary>
        /// Always asks for a remark before approving, whatever NeedComment says.
        /// </summary>
        private async void onApproveWithCommentTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToApproveTaskYouNeedNetworkConnect, Properties.Resources.Ok);
                return;
            }

            selectButton(sender);

            var page = new ReasonPage(Properties.Resources.Remark, SmartManager.Properties.Resources.SpecifyRemark);
            page.AddCancelButton(null, null, (o, args) => {
                selectButton(null);
            });
            page.OnReasonAdded += (o, args) => approveDocument(args.Reason);

            await Navigation.PushModalAsync(page.WithinNavigationPage(false));
        }

        private async void approveDocument(object comment)
        {
            string moveComment = (string)comment;
            // The loading text depends on whether this is a generated document or a task. The
            // dialog is passed into ApproveDocument, which receives it along with the comment.
            var loading = UserDialogs.Instance.Loading(ViewModel.IsGenerate ? Properties.Resources.DocumentApproving : Properties.Resources.TaskExecuting);
            var moveResult = await ViewModel.ApproveDocument(loading, moveComment, null);
            loading.Hide();

            onDocumentMoved(moveResult);
        }

        /// <summary>
        /// Common end of every move. Success raises the task-executed event. HideDoc closes the
        /// page whether or not the move succeeded. Otherwise a failure clears the highlight and
        /// shows the server log, if any, in a modal. A success that keeps the document open reloads
        /// details.
        /// </summary>
        private async void onDocumentMoved(DocumentMoveResult moveResult)
        {
            if (moveResult.Success) {
                RaiseTaskExecutedEvent();
            }

            if (moveResult.HideDoc)
            {
                await Navigation.PopAsync();
            }
            else if (!moveResult.Success)
            {
                selectButton(null);

                if (!string.IsNullOrWhiteSpace(moveResult.Log))
                {
                    var page = new MessagePage(string.Empty, moveResult.Log);
                    page.AddCancelButton();

                    await Navigation.PushModalAsync(page.WithinNavigationPage(false));
                }
            }
            else
            {
                loadDetails();
            }
        }


        private void selectButton(object sender, object alsoSelected = null)
        {
            // Phones and larger devices use different button sets, and only the set for the
            // current idiom is reset. Colors come from the app's MainColor resource.
            var mainColor = (Color)ApplicationBase.Current.Resources["MainColor"];
            if (Device.Idiom == TargetIdiom.Phone) {
                rejectPhoneButton.BackgroundColor = Color.Transparent;
                rejectPhoneButton.TextColor = mainColor;
                rejectPhoneButton.FontAttributes = FontAttributes.None;
                approvePhoneButton.BackgroundColor = Color.Transparent;
                approvePhoneButton.TextColor = mainColor;
                approvePhoneButton.FontAttributes = FontAttributes.None;
                rejectAttachmentPhoneButton.BackgroundColor = Color.Transparent;
                rejectAttachmentPhoneButton.TextColor = mainColor;
                rejectAttachmentPhoneButton.FontAttributes = FontAttributes.None;
                approveAttachmentPhoneButton.BackgroundColor = Color.Transparent;
                approveAttachmentPhoneButton.TextColor = mainColor;
                approveAttachmentPhoneButton.FontAttributes = FontAttributes.None;
            }
            else {
                rejectButton.BackgroundColor = Color.Transparent;
                rejectButton.TextColor = mainColor;
                rejectButton.FontAttributes = FontAttributes.None;
                approveWithCommentButton.BackgroundColor = Color.Transparent;
                approveWithCommentButton.TextColor = mainColor;
                approveWithCommentButton.FontAttributes = FontAttributes.None;
                approveButton.BackgroundColor = Color.Transparent;
                approveButton.TextColor = mainColor;
                approveButton.FontAttributes = FontAttributes.None;
                rejectAttachmentButton.BackgroundColor = Color.Transparent;
                rejectAttachmentButton.TextColor = mainColor;
                rejectAttachmentButton.FontAttributes = FontAttributes.None;
                approveWithCommentAttachmentButton.BackgroundColor = Color.Transparent;
                approveWithCommentAttachmentButton.TextColor = mainColor;
                approveWithCommentAttachmentButton.FontAttributes = FontAttributes.None;
                approveAttachmentButton.BackgroundColor = Color.Transparent;
                approveAttachmentButton.TextColor = mainColor;
                approveAttachmentButton.FontAttributes = FontAttributes.None;
            }


            // Every button of the current idiom is reset above, so null or non-Button arguments
            // leave nothing highlighted and the Button ones end up as the only highlighted ones.
            foreach (var buttonSelected in new[] { sender, alsoSelected }.OfType<Button>())
            {
                buttonSelected.BackgroundColor = mainColor;
                buttonSelected.TextColor = Color.White;
                buttonSelected.FontAttributes = FontAttributes.Bold;
            }
        }

        /// <summary>
        /// Status "-" highlights the reject button and its copy on the attachment tab, "+" the
        /// approve pair, and any other status clears all highlighting.
        /// </summary>
        private void fillStatusButtons(string status)
        {
            switch (status)
            {
                case "-":
                    selectButton(Device.Idiom == TargetIdiom.Phone ? rejectPhoneButton : rejectButton,
                        Device.Idiom == TargetIdiom.Phone ? rejectAttachmentPhoneButton : rejectAttachmentButton);
                    break;
                case "+":
                    selectButton(Device.Idiom == TargetIdiom.Phone ? approvePhoneButton : approveButton,
                        Device.Idiom == TargetIdiom.Phone ? approveAttachmentPhoneButton : approveAttachmentButton);
                    break;
                default:
                    selectButton(null);
                    break;
            }
        }

        /// <summary>
        /// The only extra action offered is approve-with-comment, which starts without a sender, so
        /// no button is highlighted for it.
        /// </summary>
        private async void onMoreActionsTapped(object sender, EventArgs e)
        {
            string actionResult = await DisplayActionSheet(Properties.Resources.AdditionalActions, Properties.Resources.Cancel, null, Properties.Resources.WithComment);

            if (actionResult == Properties.Resources.WithComment)
                onApproveWithCommentTapped(null, null);

        }

        /// <summary>
        /// Adding a comment needs the network; offline, only an alert is shown.
        /// </summary>
        private async void onAddCommentTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddCommentYouNeedNetworkConnect, Properties.Resources.Ok);
                return;
            }
            
            ViewModel.AddComment();
        }

        private async void chooseCaseTapped(object sender, EventArgs e)
        {
            var chooseCaseView = new ChooseCasePage();
            // A null case means the chooser was left without a choice, and the current binding is
            // kept.
            chooseCaseView.OnCaseChoosed += (o, args) =>
            {
                if (args.SelectedCase != null) {
                    ViewModel.BindToCase(args.SelectedCase);
                }
            };

            await Navigation.PushAsync(chooseCaseView);
        }

        private void tabView_SelectionChanged(object sender, Syncfusion.XForms.TabView.SelectionChangedEventArgs e)
        {
            onTabSelected(e.Name);
        }

        /// <summary>
        /// Runs after tabs are inserted or removed (for example the attachment tab), so the toolbar
        /// matches whichever tab is selected afterward.
        /// </summary>
        private void tabView_ItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var firstTab = tabView.Items[tabView.SelectedIndex];
            onTabSelected(firstTab.Title);
        }

        /// <summary>
        /// Exactly one header, the one whose title equals name, is marked selected. Opening the
        /// discussion tab while new comments exist clears the flag and saves a "COMMENTS" view
        /// date, once per batch of new comments.
        /// </summary>
        private void setTabSelected(string name)
        {
            attachmentTabHeader.IsSelected = attachmentTabHeader.Title == name;
            descriptionTabHeader.IsSelected = descriptionTabHeader.Title == name;
            if (discussionTabHeader.Title == name)
            {
                discussionTabHeader.IsSelected = true;
                if (ViewModel.HasNewComments) {
                    ViewModel.HasNewComments = false;
                    
                    ViewModel.SaveViewDate("COMMENTS");
                }
            }
            else
            {
                discussionTabHeader.IsSelected = false;
            }
        }

        /// <summary>
        /// Rebuilds the toolbar for a tab, matched by its localized title against the resource
        /// strings. Example: on the details tab of a task that is not generated, the done button
        /// appears; add-subtask appears when ParentTask has an Id of zero or less; the more menu
        /// appears when needShowDetailsMore is true. Every other tab loses these items.
        /// </summary>
        private void onTabSelected(string name)
        {
            setTabSelected(name);

            if (ViewModel.IsDocTextHtml && !ToolbarItems.Contains(_detailsBtn))
                ToolbarItems.Add(_detailsBtn);

            if (name == SmartManager.Properties.Resources.Attachment || name == SmartManager.Properties.Resources.Details)
            {
                // Generated documents never get the done button. Approval for them goes through
                // the on-page buttons.
                if (!ToolbarItems.Contains(_doneBtn) && !ViewModel.IsGenerate)
                    ToolbarItems.Add(_doneBtn);
            }
            else
            {
                if (ToolbarItems.Contains(_doneBtn))
                    ToolbarItems.Remove(_doneBtn);
            }

            if (name == SmartManager.Properties.Resources.Attachment)
            {
                ToolbarItems.Add(_attachmentMoreBtn);
            }
            else
            {
                ToolbarItems.Remove(_attachmentMoreBtn);
            }

            if (name == SmartManager.Properties.Resources.Details)
            {
                if (!ToolbarItems.Contains(_addSubtaskBtn) && ViewModel.ParentTask != null && ViewModel.ParentTask.Id <=0)
                    ToolbarItems.Add(_addSubtaskBtn);

                if (needShowDetailsMore())
                    ToolbarItems.Add(_taskMoreBtn);
            }
            else
            {
                if (ToolbarItems.Contains(_addSubtaskBtn))
                    ToolbarItems.Remove(_addSubtaskBtn);
                if (ToolbarItems.Contains(_taskMoreBtn))
                    ToolbarItems.Remove(_taskMoreBtn);
            }

            // The signature button goes first on the toolbar whenever the document has a signature
            // and the button is missing, for example after loadDetails clears the toolbar.
            if(ViewModel.HasSignature && !ToolbarItems.Contains(_signatureBtn))
            {
                ToolbarItems.Insert(0, _signatureBtn);
            }

        }

        private async void onAttachmentMoreTapped(object sender, EventArgs e)
        {
            // Signing is always offered. Viewing signatures requires a signed current attachment,
            // deletion requires the user's own attachment, and return-to-executor requires the
            // user's own non-generated item with an empty status.
            List<string> buttons = new List<string> { Properties.Resources.SignAttachment };
            if (ViewModel.CurrentAttachment != null) {
                if (ViewModel.CurrentAttachment.IsSign) {
                    buttons.Add(Properties.Resources.AttachmentSignatures);
                }
                if (ViewModel.CurrentAttachment.IsMy) {
                    buttons.Add(Properties.Resources.DeleteAttachment);
                }
            }

            if (ViewModel.IsMy && ViewModel.Status == string.Empty && !ViewModel.IsGenerate) {
                buttons.Add(Properties.Resources.ReturnToExecutor);
            }

            string actionResult = await DisplayActionSheet(Properties.Resources.AdditionalActions, Properties.Resources.Cancel, null, buttons.ToArray());

            if (actionResult == Properties.Resources.SignAttachment) 
            {
                signAttachment();
            }
            else if (actionResult == Properties.Resources.AttachmentSignatures)
            {
                openAttachmentSignatures();
            }
            else if (actionResult == Properties.Resources.DeleteAttachment)
            {
                deleteAttachment();
            }
            else if (actionResult == Properties.Resources.ReturnToExecutor)
            {
                returnToExecutor();
            }
            else if (actionResult == Properties.Resources.SignTask) {
                signTask();
            }
        }

        /// <summary>
        /// After the check-and-sign step the page is popped.
        /// </summary>
        private async void signTask()
        {
            await SignHelper.CheckAndSignTask(ViewModel.Id);
            await Navigation.PopAsync();
        }

        private async void returnToExecutor()
        {
            var page = new ReasonPage(SmartManager.Properties.Resources.IndicateTheReasonForTheReturn, SmartManager.Properties.Resources.IndicateTheReasonForTheReturn);
            page.OnReasonAdded += async (o, args) =>
            {
                // Only a successful return reloads the state through OnLoaded and leaves the page.
                // On failure the page stays as it is.
                ResultBase result = await ViewModel.ReturnToExecutor(args.Reason);
                if (result.Success)
                {
                    OnLoaded();
                    await Navigation.PopAsync();
                }
            };

            await Navigation.PushModalAsync(page.WithinNavigationPage(false));
        }

        /// <summary>
        /// Does nothing without a current attachment. The toast shows either the success text or
        /// the error from the result, and only a success reloads details so the new signature shows
        /// up.
        /// </summary>
        private async void signAttachment()
        {
            if (ViewModel.CurrentAttachment == null) return;

            var loading = UserDialogs.Instance.Loading(Properties.Resources.SignatureCreating);

            var result = await ViewModel.SignAttachment(ViewModel.CurrentAttachment, loading);

            loading.Hide();

            ApplicationBase.Current.ShowToast(result.Success ? Properties.Resources.SignatureCreated : (result.Error));

            if (result.Success) loadDetails();
        }

        private async void openAttachmentSignatures()
        {
            // The signatures page needs the attachment's local file. The PDF step runs first when
            // there is no temp name, then a plain download runs if there is still no local path.
            if (string.IsNullOrEmpty(ViewModel.CurrentAttachment.TempName))
            {
                await ViewModel.OpenAttachmentPdf(ViewModel.CurrentAttachment);
            }

            if (string.IsNullOrEmpty(ViewModel.CurrentAttachment.LocalFilePath))
            {
                await ViewModel.LoadAttachment(ViewModel.CurrentAttachment);
            }

            var page = new SignaturesPage(ViewModel.CurrentAttachment.Id, ViewModel.CurrentAttachment.LocalFilePath);

            await Navigation.PushAsync(page);
        }

        private void deleteAttachment()
        {
            ViewModel.RemoveAttachment(ViewModel.CurrentAttachment);
        }

        /// <summary>
        /// The task menu lists only the actions that apply now: adding files while there are no
        /// attachments; co-executors or observers when none are set, for items that are not
        /// generated; return-to-executor; delete when editing is allowed; and signing when the
        /// initiator must sign.
        /// </summary>
        private async void onTaskMoreTapped(object sender, EventArgs e)
        {
            List<string> buttons = new List<string>();


            if (ViewModel.Attachments.Count == 0)
            {
                buttons.Add(Properties.Resources.AddAttachment);
                buttons.Add(Properties.Resources.AttachMediaFile);
            }

            if (!ViewModel.IsGenerate)
            {

                if (ViewModel.CoExecutors == null || ViewModel.CoExecutors.Count == 0)
                {
                    buttons.Add(Properties.Resources.AddCoexecutors);
                }

                if (ViewModel.Observers == null || ViewModel.Observers.Count == 0)
                {
                    buttons.Add(Properties.Resources.NotifyMore);
                }
            }

            
            if (ViewModel.IsMy && ViewModel.Status == string.Empty && !ViewModel.IsGenerate) {
                buttons.Add(Properties.Resources.ReturnToExecutor);
            }

            if (ViewModel.AllowEdit) {
                buttons.Add(Properties.Resources.DeleteTask);
            }

            if (ViewModel.NeedInitiatorSignature) {
                buttons.Add(Properties.Resources.SignTask);
            }

            string actionResult = await DisplayActionSheet(Properties.Resources.AdditionalActions, Properties.Resources.Cancel, null, buttons.ToArray());

            if (actionResult == Properties.Resources.AddAttachment)
            {
                addContent();
            }
            else if (actionResult == Properties.Resources.AttachMediaFile)
            {
                addMedia();
            }
            else if (actionResult == Properties.Resources.AddCoexecutors)
            {
                openCoExecutorsPage();
            }
            else if (actionResult == Properties.Resources.NotifyMore)
            {
                openObserversPage();
            }
            else if (actionResult == Properties.Resources.DeleteTask)
            {
                deleteTask();
            }
            else if (actionResult == Properties.Resources.ReturnToExecutor)
            {
                returnToExecutor();
            }
            else if (actionResult == Properties.Resources.SignTask) {
                signTask();
            }
        }
        /// <summary>
        /// Matches the menu rules of onTaskMoreTapped except signing. Example: a generated document
        /// with one attachment and no edit rights gives false, so the more button is hidden.
        /// </summary>
        private bool needShowDetailsMore() {
            return ViewModel.Attachments.Count == 0 || !ViewModel.IsGenerate || ViewModel.AllowEdit;
        }

        /// <summary>
        /// Deleting needs confirmation. On success the page closes; on failure a toast shows the
        /// server message, or a generic one when that is empty.
        /// </summary>
        private async void deleteTask()
        {
            if (!await DisplayAlert(Common.CoreStandard.Properties.Resources.Confirmation, Properties.Resources.DeleteTaskSure, Properties.Resources.Yes, Properties.Resources.No))
            {
                return;
            }

            var result = await ViewModel.DeleteTask().ExecuteWithLoading(Properties.Resources.DeletingTask);

            if (result.Success)
            {
                await Navigation.PopAsync();
            }
            else
            {
                var mes = string.IsNullOrEmpty(result.ErrorMessage) ? Properties.Resources.ErrorWhileDeletingTask : result.ErrorMessage;
                ApplicationBase.Current.ShowToast(mes);
            }

        }

        /// <summary>
        /// Shows the HTML description on its own page, reached from the details toolbar button that
        /// is added when IsDocTextHtml is set.
        /// </summary>
        private async void onDetailTapped(object sender, EventArgs e)
        {
            var page = new HtmlDescriptionPage(ViewModel.HtmlDescription);

            await Navigation.PushAsync(page);
        }

        private async void onAddSubtaskTapped(object sender, EventArgs e)
        {
            // Generated documents identify the parent by Arso, KeyValue and KidCopy. Tasks use
            // their Id. A new subtask is appended to the list, which is then refreshed.
            var addPage = new AddTaskPage(ViewModel.IsGenerate ? new AddTaskViewModel(ViewModel.Arso, ViewModel.KeyValue, ViewModel.KidCopy) : new AddTaskViewModel(ViewModel.Id));
            addPage.AddCancelButton();
            addPage.TaskAdded += async (o, args) => {
                ViewModel.AddSubtask(args.ViewModel);
                await Task.Delay(200); //Время на анимацию клавиатуры, чтобы при обновлении списка задач она не заезжала за списоок
                tasksListView.UpdateView?.Invoke();
            };
            await Navigation.PushModalAsync(addPage.WithinNavigationPage(false));
        }

        private void drawerToogleTapped(object sender, EventArgs e)
        {
            navigationDrawer.ToggleDrawer();
        }

        /// <summary>
        /// Opens the parent task with the same page choice as onSubTaskTapped but with the subtask
        /// flag false. Nothing is subscribed, so changes there do not flow back into this page.
        /// </summary>
        private void OnBaseTaskTapped(object sender, EventArgs e)
        {
            ContentPage page;
            var documentViewModel = new DocumentViewModel(ViewModel.ParentTask);
            if ((!documentViewModel.IsGenerate && string.IsNullOrEmpty(documentViewModel.Arso)) || documentViewModel.Status == "?")
            {

                if(!string.IsNullOrEmpty(documentViewModel.ExternalSource) && documentViewModel.ExternalSource.CompareEx("C")){

                    page = new ForceBPMTaskEditPage(documentViewModel, false);

                } else {

                    page = new EditTaskPage(documentViewModel, false);
                }
                
            }
            else
            {
                page = new EditDocumentTaskAttachmentPage(documentViewModel, false);
            }
            
            Navigation.PushAsync(page);
        }

        private async void downloadAttachment(object sender, EventArgs e)
        {
            var attachment = this.ViewModel.CurrentAttachment;

            // A second tap while the attachment is still loading is ignored. An empty path from
            // the download counts as a failure.
            if (attachment.IsLoading) return;

            var filePath = await ViewModel.DownloadAttachment(attachment);

            if (string.IsNullOrEmpty(filePath)) {
                await UserDialogs.Instance.AlertAsync(Properties.Resources.ErrorWhileFileOpening);
                return;
            }

            string fileTarget;
            // iOS shows a fixed location label instead of a path. Android and every other platform
            // show the real file path.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    fileTarget = "Documents (iTunes)";
                    break;
                case Device.Android:
                default:
                    fileTarget = filePath;
                    break;
            }

            // The confirm dialog runs on the main thread. Choosing open-with hands the file to the
            // system launcher.
            Device.BeginInvokeOnMainThread(async () =>
           {
               if (await UserDialogs.Instance.ConfirmAsync(Properties.Resources.FileSavedIn + " " + fileTarget, null, Properties.Resources.OpenWith, Properties.Resources.Cancel))
               {
                   await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(filePath) });
               }
           });
        }

		/// <summary>
		/// Same return flow as returnToExecutor, but the reason handler is the named method below
		/// instead of a lambda.
		/// </summary>
		private async void OnReturnToExecutor(object sender, EventArgs eventArgs)
		{
			ReasonPage returnReasonPage = new ReasonPage(
				AppResources.IndicateTheReasonForTheReturn,
				AppResources.IndicateTheReasonForTheReturn);
			
			returnReasonPage.OnReasonAdded += Ctp_OnReasonAdded;

			await Navigation.PushModalAsync(returnReasonPage.WithinNavigationPage(false));
		}

		/// <summary>
		/// Returns the item with the given reason. Only success reloads through OnLoaded and closes
		/// the page; a failure leaves it open.
		/// </summary>
		private async void Ctp_OnReasonAdded(object o, ReasonEventArgs args)
        {
            ResultBase result = await ViewModel.ReturnToExecutor(args.Reason);
            if (result.Success)
            {
                OnLoaded();
                await Navigation.PopAsync();
            }
        }
    }
}

/*
 * Drives one task's edit screen. The parameterless constructor builds the toolbar and the
 * business-object template. The other constructors fill the shared ViewModel and adjust the
 * toolbar. OnLoaded, or the authentication callback, loads details and attachment types. Handlers
 * for attachments, users, dates, comments, subtasks and approval call into that ViewModel and then
 * navigate. Approval may pass through a Formio form and a reason page before reaching the view
 * model. Move results come back through onDocumentMoved. OnAppearing and OnDisappearing pair the
 * MessagingCenter subscription and the AuthenticationCompleted handler, and OnDisappearing saves
 * pending changes.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Linq;
using SmartManager.Model.Result;
using Newtonsoft.Json;
using Common.CoreStandard.Controls;
using Plugin.CustomFilePicker;
using SmartManager.Model;
using SmartManager.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using FormioEngineStandard.Model;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using SmartManager.Helpers;
using AttachmentHelper = SmartManager.Helpers.AttachmentHelper;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using FormioPage = FormioEngineStandard.View.FormioPage;
using FormioViewModel = FormioEngineStandard.ViewModel.FormioViewModel;
using Syncfusion.ListView.XForms;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.ViewModel;
using MimeTypes;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.SimpleLogger;
using SmartManager.Controls;
using SmartManager.Properties;
using AppResources = SmartManager.Properties.Resources;
using SmartManager.Tools;
using SmartManager.View.Base;
using Xamarin.Forms.Xaml;
using VisualElement = Xamarin.Forms.VisualElement;
using ImageButton = Xamarin.Forms.ImageButton;

namespace SmartManager.View
{
    /// <summary>
    /// Force BPM Task Edit Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceBPMTaskEditPage : ForceBPMTaskEditPageXaml
    {
        /// <summary>
        /// Keeps the document view model passed to the second constructor; ViewModel itself is
        /// filled from it there.
        /// </summary>
        DocumentViewModel _docVM;

        /// <summary>
        /// The Clicked handler is rebound by refreshDoneBtn each time the status is applied, and
        /// the item is removed from the toolbar when the status is "+".
        /// </summary>
        ToolbarItem _doneBtn;
        /// <summary>
        /// Created lazily in OnLoaded, and only for top-level tasks; the null check stops a second
        /// insertion when OnLoaded runs again.
        /// </summary>
        ToolbarItem addSubtaskBtn;
        /// <summary>
        /// Added to the toolbar only by the document constructor, and only when
        /// ViewModel.HasSignature is true.
        /// </summary>
        ToolbarItem _signatureBtn;

        #region Constructors

        /// <summary>
        /// Both other constructors chain here, so the done and more items already exist at indexes
        /// 0 and 1 before the signature and subtask buttons are inserted around them.
        /// </summary>
        public ForceBPMTaskEditPage()
		{
			InitializeComponent();
            // Business-object rows are built in code rather than XAML so that each row can wire
            // its own tap, list and template handlers to this page.
            businessObjectsListView.ItemTemplate = new DataTemplate(LoadDataTemplate);
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
            On<iOS>().SetUseSafeArea(true);
            _signatureBtn = new ToolbarItem() { Text = "Подпись", Icon = "signature.png" };
            _signatureBtn.Clicked += _signatureBtn_Clicked;

            _doneBtn = new ToolbarItem() { Text = Properties.Resources.Perform, Icon = "sm_done_toolbar.png" };
            _doneBtn.Clicked += onApproveTapped;

            var moreBtn = new ToolbarItem() { Text = Properties.Resources.More, Icon = "sm_more.png" };
            // On iOS these items get priority -1; the subtask button created in OnLoaded receives
            // the same value, so all of them are treated alike.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _signatureBtn.Priority = -1;
                moreBtn.Priority = -1;
                _doneBtn.Priority = -1;
            }

            moreBtn.Clicked += onMoreTapped;

            // Final order example: with a signature and no parent, Insert(0) gives [signature,
            // done, more], and OnLoaded's Insert(1) gives [signature, subtask, done, more].
            // Without a signature the result is [done, subtask, more].
            ToolbarItems.Add(_doneBtn);
            ToolbarItems.Add(moreBtn);

            // Scrolls to the newest comment after one is added; LastOrDefault yields null when the
            // comment list is empty.
            ViewModel.CommentAdded += (sender, args) => {
                detailsListView.ScrollTo(ViewModel.Comments.LastOrDefault(), ScrollToPosition.End, true);
            };

            // Taps raised from inside the view model open the same chooser pages as the page's own
            // tap handlers.
            ViewModel.CoExecutorClicked += (sender, args) => { onCoExecutorsTapped(sender, args); };
            ViewModel.ObserverClicked += (sender, args) => { onObserversTapped(sender, args); };

        }

        /// <summary>
        /// Awaits the view model's sign check and shows the entry stored under the "MESSAGE" key,
        /// so the result must contain that key.
        /// </summary>
        private async void _signatureBtn_Clicked(object sender, EventArgs e)
        {
            var vmCheckRes = await ViewModel.TaskSignCheck();

            var vmCheckResDict = vmCheckRes;
            await DisplayAlert(Properties.Resources.Message, vmCheckResDict["MESSAGE"].ToString(), "OK");
        }

        /// <summary>
        /// IsDocSubTask is set before Fill runs. The signature button is inserted and the done
        /// button refreshed only after Fill, because both read values that Fill populates.
        /// </summary>
        public ForceBPMTaskEditPage(DocumentViewModel vm, bool isSubTask = false) : this()
        {
            _docVM = vm;
            ViewModel.IsDocSubTask = isSubTask;
            ViewModel.Fill(vm);
            if (ViewModel.HasSignature)
            {
                ToolbarItems.Insert(0, _signatureBtn);
            }
            refreshDoneBtn(ViewModel.Status);
        }

        /// <summary>
        /// Loads saved details by id only; the done button is refreshed later, when loadDetails
        /// runs from OnLoaded or from the authentication callback.
        /// </summary>
        public ForceBPMTaskEditPage(int id) : this()
        {
            ViewModel.FillSavedDetails(id);
        }

        /// <summary>
        /// Subscribes to the unfocus message each time the page appears; OnDisappearing removes the
        /// subscription.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the app sends "UnfocusCommentAction", the comment editor loses focus. This is
            // the same action as OnViewEvent.
            Xamarin.Forms.MessagingCenter.Subscribe<ApplicationBase>(SmartManager.Helpers.Settings.MessagingSubscriber, "UnfocusCommentAction", (sender) => {
                commentEditor.Unfocus();
            });

            ((App)App.Current).AuthenticationCompleted -= onAuthenticationCompleted;
            ((App)App.Current).AuthenticationCompleted += onAuthenticationCompleted;
        }

        /// <summary>
        /// Runs when authentication finishes after the page has loaded. loadDetails is not awaited
        /// here, so attachment types start loading while the details are still in flight.
        /// </summary>
        void onAuthenticationCompleted(object sender, EventArgs args)
        {
            loadDetails();
            loadAttacmentsTypes();
        }

        /// <summary>
        /// Saves on leaving only when something changed and no operation is running. The save is
        /// posted to the main thread and not awaited, so the page continues tearing down.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (ViewModel.IsChanged && ViewModel.IsNotBusy)
                Device.BeginInvokeOnMainThread(async () => { await ViewModel.Save(); });

            // Unsubscribing here mirrors OnAppearing, so a hidden page neither unfocuses the
            // editor nor reloads after authentication.
            Xamarin.Forms.MessagingCenter.Unsubscribe<ApplicationBase>(SmartManager.Helpers.Settings.MessagingSubscriber, "UnfocusCommentAction");

            ((App)App.Current).AuthenticationCompleted -= onAuthenticationCompleted;
        }

        /// <summary>
        /// Also called again by the return-to-executor handlers after a successful return, which
        /// reloads the details when the app is ready.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // A parent with a positive Id marks this as a subtask, so the add-subtask button is
            // offered only on top-level tasks.
            if(ViewModel.ParentTask == null || ViewModel.ParentTask.Id <= 0)
            {
                if (addSubtaskBtn == null)
                {
                    addSubtaskBtn = new ToolbarItem() { Text = Properties.Resources.AddSubtask, Icon = "subtasks.png" };
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        addSubtaskBtn.Priority = -1;
                    }

                    addSubtaskBtn.Clicked += onAddSubtaskTapped;

                    ToolbarItems.Insert(1, addSubtaskBtn);
                }
            }

            // Details load here only when authentication and properties are both ready. Otherwise
            // the AuthenticationCompleted handler added in OnAppearing triggers the load.
            if (Common.CoreStandard.Helpers.Settings.IsAutenticated && Common.CoreStandard.Helpers.Settings.IsPropertiesLoaded)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await loadDetails();
                    loadAttacmentsTypes();

                    // Each business-object item is two rows of this height: the header grid and
                    // the attachment list from LoadDataTemplate. For example, 3 keys on Android
                    // give 3 * 2 * 46 = 276.
                    var businessObjectItemHeightRequest = Device.RuntimePlatform == Device.iOS ? 42 : 46;
                    if (ViewModel.BusinessObjectKeys != null && ViewModel.BusinessObjectKeys.Any())
                    {
                        businessObjectsListView.HeightRequest = ViewModel.BusinessObjectKeys.Count * 2 * businessObjectItemHeightRequest;
                    }
                });
            }
        }

        /// <summary>
        /// Both possible handlers are detached first, so repeated calls never leave the button with
        /// two handlers attached.
        /// </summary>
        void refreshDoneBtn(string status)
        {
            _doneBtn.Clicked -= onApproveTapped;
            _doneBtn.Clicked -= onReturnToWorkTapped;

            // The status "+" hides the button; any other status restores the "Perform" text, icon
            // and approve handler.
            if (status == "+")
            {
                ToolbarItems.Remove(_doneBtn);
            }
            else
            {
                _doneBtn.Text = Properties.Resources.Perform;
                _doneBtn.Icon = "sm_done_toolbar.png";
                _doneBtn.Clicked += onApproveTapped;
            }
        }


        #endregion

        #region Methods

        /// <summary>
        /// The button is refreshed only after the await, because the status comes from the freshly
        /// loaded details.
        /// </summary>
        async Task loadDetails()
        {
            await ViewModel.LoadDetails();

            try
            {
                // An ObjectDisposedException raised while touching the toolbar here is swallowed,
                // so the load still completes without raising.
                refreshDoneBtn(ViewModel.Status);
            }
            catch (ObjectDisposedException)
            { }
        }

        /// <summary>
        /// Fire-and-forget wrapper so that non-async callers can start the attachment-type load
        /// without awaiting it.
        /// </summary>
        async void loadAttacmentsTypes()
        {
            await ViewModel.LoadAttachmentsTypes();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Picking is refused offline. A cancelled or empty pick is dropped by attachMediaFile's
        /// null and empty-path check.
        /// </summary>
        public async void onAddImageClicked(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode,
                    Properties.Resources.ToAddAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
                return;
            }
            var mediaFile = await AttachmentHelper.PickMediaFileAsync(this);
            attachMediaFile(mediaFile);
        }

        /// <summary>
        /// The null-conditional check covers both a cancelled pick (null file) and a file without a
        /// path.
        /// </summary>
        void attachMediaFile(MediaFile mediaFile)
        {
            if (string.IsNullOrEmpty(mediaFile?.Path)) return;

            ViewModel.AddAttachment(mediaFile.Path);
        }

        /// <summary>
        /// Same offline guard as the image path; a null file from the picker means the user
        /// cancelled.
        /// </summary>
        public async void onAddContentClicked(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode,
                    Properties.Resources.ToAddAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
                return;
            }

            var file = await AttachmentHelper.PickFileAsync();
            if (file == null)
                return;

            ViewModel.AddAttachment(file);
        }

        /// <summary>
        /// Guards run in order: unauthenticated taps are ignored silently, offline taps show an
        /// alert, and a tap with no item data does nothing.
        /// </summary>
        async void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (!Common.CoreStandard.Helpers.Settings.IsAutenticated)
                return;

            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToOpenAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
                return;
            }

            if (e.ItemData == null) return;
            var attachment = (AttachmentViewModel)e.ItemData;

            // Related attachments skip the action sheet and open the related document's attachment
            // page, using the Rel values held on the view model.
            if (attachment.IsRelated)
            {
                await Navigation.PushAsync(new EditDocumentTaskAttachmentPage(ViewModel.RelArso, ViewModel.RelKeyValue,
                    ViewModel.RelKidCopy));
                return;
            }

            var review = Properties.Resources.Review;
            var openWith = Properties.Resources.OpenWith;
            var delete = Properties.Resources.Delete;

            // The chosen button text is compared with the localized labels below; Cancel or
            // dismissal matches none of them, so nothing happens.
            var action = await DisplayActionSheet(Properties.Resources.AttachMediaFile, Properties.Resources.Cancel, null, review, openWith, delete);
            if (action == review)
            {
                // Viewer choice is by upper-cased extension. For example, "jpg" becomes "JPG" and
                // opens the image viewer. Word, text and RTF files go through OpenAttachmentPdf
                // and are shown from LocalPdfFilePath. Anything else is handed to the platform.
                switch (attachment.FileExt.ToUpper())
                {
                    case "JPG":
                    case "JPEG":
                    case "PNG":
                        await ViewModel.OpenAttachment(attachment);
                        var imagePage =
                            new ImageViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);
                        // The modal push is posted to the main thread after the attachment call
                        // has completed.
                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PushModalAsync(imagePage.WithinNavigationPage(false));
                        });

                        break;
                    case "PDF":
                        await ViewModel.OpenAttachment(attachment);
                        var pdfPage = new PdfViewerPage(attachment.FileName, attachment.TempName,
                            attachment.LocalFilePath);
                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PushModalAsync(pdfPage.WithinNavigationPage(false));
                        });

                        break;
                    case "DOCX":
                    case "DOC":
                    case "TXT":
                    case "RTF":
                        await ViewModel.OpenAttachmentPdf(attachment);
                        var pdfDocPage = new PdfViewerPage(attachment.FileName, attachment.TempName,
                            attachment.LocalPdfFilePath);
                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PushModalAsync(pdfDocPage.WithinNavigationPage(false));
                        });

                        break;
                    default:
                        await ViewModel.OpenAttachment(attachment);
                        // On iOS the file is opened through the custom picker plugin, which
                        // receives a JSON object holding FILEPATH and FILENAME. Other platforms
                        // use Xamarin.Essentials' Launcher.
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            var keepFileProperties =
                                new Dictionary<string, string>
                                {
                                    {"FILEPATH", attachment.LocalFilePath}, {"FILENAME", attachment.FileName}
                                };
                            Plugin.CustomFilePicker.CrossFilePicker.Current.OpenFile(JsonConvert.SerializeObject(keepFileProperties));
                        }
                        else
                        {
                            await Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(attachment.LocalFilePath)
                            });
                        }

                        break;
                }
            }
            else if (action == openWith)
            {
                await ViewModel.OpenAttachment(attachment);
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(attachment.LocalFilePath)
                });
            }
            else if (action == delete)
            {
                // Removal happens only after the user confirms; cancelling keeps the attachment.
                var question = await UserDialogs.Instance.ConfirmAsync(Properties.Resources.AreYouSureYouWantToDeleteTheFile, null, Properties.Resources.Yes, Properties.Resources.Cancel);
                if (question)
                {
                    ViewModel.RemoveAttachment(attachment);
                }
            }
        }

        /// <summary>
        /// A null user from the chooser leaves the current performer unchanged.
        /// </summary>
        async void onChooseUserClick(object sender, EventArgs e)
        {
            var chooseUserPage = new ChooseUserPage(ViewModel.AllUsers, Properties.Resources.SpecifyResponsible, Properties.Resources.ResponsibleEllipsis);
            chooseUserPage.OnUserChoosed += (o, args) => {
                if (args.CurrentUser != null)
                    ViewModel.Performer = args.CurrentUser;
            };
            await Navigation.PushAsync(chooseUserPage);
        }

        /// <summary>
        /// The button toggles the picker. An unset DatePlan, equal to DateTime.MinValue, preselects
        /// tomorrow instead of year 1.
        /// </summary>
        void onChooseDateClick(object sender, EventArgs e)
        {
            if (dateTimePicker.IsOpen == false)
            {
                var date = ViewModel.DatePlan != DateTime.MinValue ? ViewModel.DatePlan : DateTime.Now.AddDays(1);
                dateTimePicker.Date = date;
                dateTimePicker.IsOpen = true;
            }
            else
                dateTimePicker.IsOpen = false;
        }

        private void onDateSelected(object sender, DateSelectedEventArgs e)
        {
            ViewModel.DatePlan = e.Date;
        }

        void onSpecifyCoExecutorsTapped(object sender, EventArgs e)
        {
            openCoExecutorsPage();
        }

        void onCoExecutorsTapped(object sender, EventArgs eventArgs)
        {
            openCoExecutorsPage();
        }

        /// <summary>
        /// A null selection leaves the co-executors untouched. An empty selection clears them and
        /// sets HasCoExecutors to false. The selection is wrapped in a new ObservableCollectionFast
        /// before it is assigned.
        /// </summary>
        async void openCoExecutorsPage()
        {
            var chooseUsersPage = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.CoExecutors, Properties.Resources.SpecifyCoExecutors, Properties.Resources.CoExecutorEllipsis);
            chooseUsersPage.OnUsersChoosed += (o, args) => {
                if (args.SelectedItems != null)
                {
                    ViewModel.CoExecutors = new ObservableCollectionFast<Common.CoreStandard.Model.User>(args.SelectedItems);
                    ViewModel.HasCoExecutors = ViewModel.CoExecutors.Count > 0;
                }
            };
            await Navigation.PushAsync(chooseUsersPage);
        }


        void onSpecifyObserversTapped(object sender, EventArgs e)
        {
            openObserversPage();
        }

        void onObserversTapped(object sender, EventArgs eventArgs)
        {
            openObserversPage();
        }

        /// <summary>
        /// Works like the co-executor chooser, but the selected list is assigned to Observers as
        /// returned, without wrapping.
        /// </summary>
        async void openObserversPage()
        {
            var chooseUsersPage = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Observers, Properties.Resources.Notify, Properties.Resources.NotifyEllipsis);
            chooseUsersPage.OnUsersChoosed += (o, args) => {
                if (args.SelectedItems != null)
                {
                    ViewModel.Observers = args.SelectedItems;
                    ViewModel.HasObservers = ViewModel.Observers.Count > 0;
                }
            };
            await Navigation.PushAsync(chooseUsersPage);
        }

        /// <summary>
        /// Refused offline. ExecuteWithLoading shows a loading indicator labelled ToWork while the
        /// move runs, and the outcome is handled by onDocumentMoved.
        /// </summary>
        async void onReturnToWorkTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode,
                    Properties.Resources.ToReturnTaskToWorkYouNeedNetwork,
                    Properties.Resources.Ok);
                return;
            }
            var moveResult = await ViewModel.TaskToWork().ExecuteWithLoading(Properties.Resources.ToWork);
            onDocumentMoved(moveResult);
        }



        /// <summary>
        /// Polls every 10 ms until the view model is idle, so approval never starts while a load or
        /// save is still running.
        /// </summary>
        async void onApproveTapped(object sender, EventArgs e)
        {
            while (ViewModel.IsBusy)
                await Task.Delay(10);
            var form = ViewModel.Form;
            if (form == null)
                approveTask(null);
            else
            {
                // Unsubscribing first keeps exactly one handler when the button is tapped more
                // than once. The handler also removes itself, so a submitted form triggers
                // approval once.
                Xamarin.Forms.MessagingCenter.Unsubscribe<ApplicationBase, string>(SmartManager.Helpers.Settings.MessagingSubscriber, "FormioApproved");
                Xamarin.Forms.MessagingCenter.Subscribe<ApplicationBase, string>(SmartManager.Helpers.Settings.MessagingSubscriber, "FormioApproved", async (messageSender, submissions) => {
                    Xamarin.Forms.MessagingCenter.Unsubscribe<ApplicationBase, string>(SmartManager.Helpers.Settings.MessagingSubscriber, "FormioApproved");
                    Device.BeginInvokeOnMainThread(() => {
                        // The submission string from the form is passed on to approveTask, and
                        // from there to the view model's ApproveDocument.
                        approveTask(submissions);
                    });
                });

                var formsPage = new FormioPage(new FormioViewModel()
                {
                    Title = Properties.Resources.MakeDesicion,
                    FormInitializationResult = new FormioEngineStandard.Model.FormInitializationResult()
                    {
                        Components = form.Components,
                        FormCode = form.FormCode,
                        Properties = form.Properties,
                        Submission = form.Submission,
                        CustomStyles = form.CustomStyles
                    },
                    AfterFormSubmitSuccessAction = (FormioEngineStandard.Model.FormioSubmitResult res) => {
                        // A successful submit only closes the form; approval itself is started by
                        // the "FormioApproved" message.
                        Device.BeginInvokeOnMainThread(async () => { await Navigation.PopModalAsync(); });
                    }
                });

                // Cancelling the form drops the subscription, so a later submit from another form
                // does not approve this task.
                formsPage.AddCancelButton(null, null, async (objectSender, eventArgs) =>
                {
                    Xamarin.Forms.MessagingCenter.Unsubscribe<ApplicationBase, string>(SmartManager.Helpers.Settings.MessagingSubscriber, "FormioApproved");
                });

                await Navigation.PushModalAsync(formsPage.WithinNavigationPage(false));
            }
        }

        /// <summary>
        /// The comment arrives as object because ReasonPage passes args.Reason; it is cast to
        /// string. The loading dialog is handed to the view model and hidden here once the call
        /// returns.
        /// </summary>
        async void approveDocument(object comment, string submissions = null)
        {
            var cmnt = (string)comment;
            var loading = UserDialogs.Instance.Loading(Properties.Resources.TaskExecuting);
            var moveResult = await ViewModel.ApproveDocument(loading, cmnt, submissions);
            loading.Hide();

            onDocumentMoved(moveResult);
        }

        /// <summary>
        /// HideDoc is checked whether or not the move succeeded. A failed move with a non-blank log
        /// shows that log in a modal. A success that keeps the page reloads details and attachment
        /// types.
        /// </summary>
        async void onDocumentMoved(DocumentMoveResult moveResult)
        {
            // Listeners such as a parent page's onSubTaskTapped handler update their subtask row
            // when this event fires.
            if (moveResult.Success)
                RaiseTaskExecutedEvent();

            if (moveResult.HideDoc)
                await Navigation.PopAsync();
            else if (!moveResult.Success)
            {
                if (!string.IsNullOrWhiteSpace(moveResult.Log))
                {
                    var messagePage = new MessagePage("", moveResult.Log);
                    messagePage.AddCancelButton(null, null, null);
                    await Navigation.PushModalAsync(messagePage.WithinNavigationPage(false));
                }
            }
            else
            {
                loadDetails();
                loadAttacmentsTypes();
            }
        }

        /// <summary>
        /// The comment is added only when the network is reachable; otherwise an offline alert is
        /// shown.
        /// </summary>
        async void onAddCommentTapped(object sender, EventArgs e)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddCommentYouNeedNetworkConnect, Properties.Resources.Ok);
                return;
            }
            ViewModel.AddComment();
        }

        void chooseCaseTapped(object sender, EventArgs e)
        {
            chooseCase();
        }

        /// <summary>
        /// Binding happens only when a case is returned; a null selection leaves the task
        /// unchanged.
        /// </summary>
        async void chooseCase()
        {
            var chooseCasePage = new ChooseCasePage();
            chooseCasePage.OnCaseChoosed += (o, args) => { if (args.SelectedCase != null) ViewModel.BindToCase(args.SelectedCase); };
            await Navigation.PushAsync(chooseCasePage);
        }

        /// <summary>
        /// Only applicable actions are offered. Example: case set, no co-executors, observers
        /// present and editing allowed gives [AddCoexecutors, DeleteTask].
        /// </summary>
        async void onMoreTapped(object sender, EventArgs e)
        {
            var actions = new List<string>();

            if (ViewModel.Case == null)
                actions.Add(Properties.Resources.SpecifyCase);
            if (ViewModel.CoExecutors == null || ViewModel.CoExecutors.Count == 0)
                actions.Add(Properties.Resources.AddCoexecutors);
            if (ViewModel.Observers == null || ViewModel.Observers.Count == 0)
                actions.Add(Properties.Resources.NotifyMore);
            if (ViewModel.AllowEdit)
                actions.Add(Properties.Resources.DeleteTask);
            if (ViewModel.NeedInitiatorSignature)
                actions.Add(Properties.Resources.SignTask);
            
            var action = await DisplayActionSheet(Properties.Resources.AdditionalActions,
                Properties.Resources.Cancel, null, actions.ToArray());
            if (action == Properties.Resources.SpecifyCase)
                chooseCase();
            else if (action == Properties.Resources.AddCoexecutors)
                openCoExecutorsPage();
            else if (action == Properties.Resources.NotifyMore)
                openObserversPage();
            else if (action == Properties.Resources.DeleteTask)
                deleteTask();
            else if (action == Properties.Resources.SignTask)
                signTask();
        }

        /// <summary>
        /// The page pops after the sign check whatever the check returned.
        /// </summary>
        async void signTask()
        {
            await SignHelper.CheckAndSignTask(ViewModel.Id);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// On a successful return, OnLoaded is rerun before popping, so details reload while the
        /// page is still live.
        /// </summary>
        async void returnTask()
        {
            var reasonPage = new ReasonPage(Properties.Resources.IndicateTheReasonForTheReturn,
                Properties.Resources.IndicateTheReasonForTheReturn);
            reasonPage.OnReasonAdded += async (o, args) =>
            {
                var res = await ViewModel.ReturnToExecutor(args.Reason);

                if (res.Success)
                {
                    OnLoaded();
                    await Navigation.PopAsync();
                }
            };

            await Navigation.PushModalAsync(reasonPage.WithinNavigationPage(false));
        }

        /// <summary>
        /// The new subtask gets this task's Id as its parent. If this task has a case, the subtask
        /// inherits it and cannot pick another.
        /// </summary>
        async void onAddSubtaskTapped(object sender, EventArgs e)
        {
            var newTaskVM = new AddTaskViewModel(ViewModel.Id);
            if (ViewModel.Case != null)
            {
                newTaskVM.AllowAddCase = false;
                newTaskVM.Case = ViewModel.Case;
            }
            var addTaskPage = new AddTaskPage(newTaskVM);
            addTaskPage.AddCancelButton(null, null, null);
            addTaskPage.TaskAdded += async (o, args) => {
                ViewModel.AddSubtask(args.ViewModel);
                // The list view is refreshed after a 200 ms pause; UpdateView is invoked only when
                // something is assigned to it.
                await Task.Delay(200);
                detailsListView.UpdateView?.Invoke();
            };
            await Navigation.PushModalAsync(addTaskPage.WithinNavigationPage(false));
        }
        #endregion

        /// <summary>
        /// Only subtask rows navigate; other detail items, such as comments, are ignored.
        /// </summary>
        void onDetailTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var detail = e.Item as SubtaskViewModel;
            if (detail != null)
                onSubTaskTapped(detail);
        }

        #region Methods
        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, the test is (!IsGenerate &amp;&amp; Arso empty)
        /// || Status == "?". Example: IsGenerate true, Arso "x", Status "?" still opens a task
        /// page, where ExternalSource "C" selects this page type. Everything else opens the
        /// attachment page.
        /// </summary>
        private void onSubTaskTapped(SubtaskViewModel vm)
        {
            var subViewModel = new DocumentViewModel(vm.AllInfo);
            ContentPage page;
            // Go to the Task page
            if (!subViewModel.IsGenerate && string.IsNullOrEmpty(subViewModel.Arso) || subViewModel.Status == "?")
            {
                if (!string.IsNullOrEmpty(subViewModel.ExternalSource) && subViewModel.ExternalSource.CompareEx("C"))
                {
                    page = new ForceBPMTaskEditPage(subViewModel, false);
                }
                else page = new EditTaskPage(subViewModel, false);
            }
            // Go to the Document Attachment page
            else page = new EditDocumentTaskAttachmentPage(subViewModel, false);

            // Events are wired only when the opened page derives from EditTaskPageBase. Changes,
            // deletions and executions on the child then update this page's subtask list.
            var pageWithEvents = page as EditTaskPageBase;

            if(pageWithEvents != null)
            {
                pageWithEvents.ViewModel.TaskChanged += async (obj, args) =>
                {
                    ViewModel.UpdateSubtask((EditTaskViewModel)obj);
                    await Task.Delay(200);
                    detailsListView.UpdateView?.Invoke();
                };

                pageWithEvents.ViewModel.TaskDeleted += async (o, args) =>
                {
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

        /// <summary>
        /// Nothing is deleted without confirmation. On failure the server's message is shown, or
        /// the generic text when the server sent none.
        /// </summary>
        private async void deleteTask()
        {
            // Are we sure
            if (!await DisplayAlert(Common.CoreStandard.Properties.Resources.Confirmation, AppResources.DeleteTaskSure, AppResources.Yes, AppResources.No))
                return;

            var result = await ViewModel.DeleteTask().ExecuteWithLoading(AppResources.DeletingTask);

            if (result.Success)
            {
                await Navigation.PopAsync();
            }
            else
            {
                var msg = string.IsNullOrEmpty(result.ErrorMessage) ? AppResources.ErrorWhileDeletingTask : result.ErrorMessage;
                ApplicationBase.Current.ShowToast(msg, Acr.UserDialogs.ToastPosition.Top);
            }
        }

        /// <summary>
        /// Uses the same page routing as onSubTaskTapped, applied to the parent task, but wires no
        /// events, so changes made there do not flow back to this page.
        /// </summary>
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

        /// <summary>
        /// Refused offline. When NeedComment is set, a reason page collects the result text first;
        /// otherwise the task is approved with an empty comment.
        /// </summary>
        private async void approveTask(string submissions = null)
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(AppResources.OfflineMode, AppResources.ToApproveTaskYouNeedNetworkConnect, AppResources.Ok);
                return;
            }


            if (ViewModel.NeedComment)
            {
                var reasonPage = new ReasonPage(AppResources.Result, AppResources.SpecifyResult);
                reasonPage.AddCancelButton();

                reasonPage.OnReasonAdded += (o, args) => approveDocument(args.Reason, submissions);

                await Navigation.PushModalAsync(reasonPage.WithinNavigationPage(false));
            }
            else
            {
                approveDocument(string.Empty, submissions);
            }
        }

        /// <summary>
        /// The sender is the title StackLayout from LoadDataTemplate; its first three children are
        /// the hidden labels bound to Key, DefinitionCode and BusinessObjectKeyType, in that order.
        /// </summary>
        public async void onAddAttachmentClicked(object sender, EventArgs e)
        {
            var view = sender as StackLayout;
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
                    var selected = await DisplayActionSheet(AppResources.AttachMediaFile, AppResources.Cancel, null, availableTypes.ToArray());

                    selectedTypeName = selected;
                }
                // Take the only option available
                else selectedTypeName = allowedTypes.First().Name;


            }

            if (string.IsNullOrEmpty(selectedTypeName))
                return;

            // A cancelled action sheet returns the Cancel text, which matches no type name, so
            // sourceType is null and nothing is picked.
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
                    // iOS expects uniform type identifiers from FileExtensionService; other
                    // platforms expect MIME types from MimeTypeMap.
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

                // The Busy scope covers only the picker call, so the polling loop in
                // onApproveTapped also waits while a file is being chosen.
                using(new Busy(ViewModel))
                {
                    fileData = await Plugin.FilePicker.CrossFilePicker.Current.PickFile(availableMemeTypes.ToArray());
                }


                if (fileData == null)
                    return;

                // The file is stored against the business-object key and definition code read from
                // the tapped row. Any exception from picking or adding ends the method without a
                // message.
                await ViewModel.AddAttachment(fileData, definitionCode, key, businessObjectKeyType);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Has the same flow as onAddContentClicked, without event arguments.
        /// </summary>
        private async void addContent()
        {
            if (!ApplicationBase.IsNetworkReachable)
            {
                await DisplayAlert(AppResources.OfflineMode, AppResources.ToAddAttachmentYouNeedNetworkConn, AppResources.Ok);
                return;
            }

            var fileData = await AttachmentHelper.PickFileAsync();

            if (fileData == null) 
                return;

            ViewModel.AddAttachment(fileData);
        }
        #endregion

		private void OnViewEvent(ApplicationBase sender)
		{
			commentEditor.Unfocus();
		}

		private async void Save()
		{
			await ViewModel.Save();
		}

		/// <summary>
		/// Works like returnTask, except that the reason page is wrapped with
		/// WithinNavigationPage's default argument.
		/// </summary>
		private async void returnToExecutor_Handler(object sender, EventArgs e)
		{
			var page = new ReasonPage(AppResources.IndicateTheReasonForTheReturn, AppResources.IndicateTheReasonForTheReturn);
			page.OnReasonAdded += async (o, args) =>
			{
				var result = await ViewModel.ReturnToExecutor(args.Reason);
				if (result.Success)
				{
					OnLoaded();
					await Navigation.PopAsync();
				}

			};
			await Navigation.PushModalAsync(page.WithinNavigationPage());
		}

		#region attachments

		#region loading
		/// <summary>
		/// Builds one business-object item: a header with an icon, the DefinitionName title and a
		/// tappable add area, above a horizontal list of that object's attachments. Both rows are
		/// 42 on iOS and 46 elsewhere, which is what OnLoaded's height formula assumes.
		/// </summary>
		protected Xamarin.Forms.View LoadDataTemplate()
		{
			var grid = new Grid() { HeightRequest = Device.RuntimePlatform == Device.iOS ? 42 : 46 };
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
			grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });

			// attachment icon
			grid.Children.Add(new ImageButton
			{
				Padding = new Thickness(5),
				Source = "attachement.png",
				IsEnabled = false,
				HeightRequest = 32,
				WidthRequest = 32,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			}, 0, 0);

			// TITLE
			grid.Children.Add(new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand }, 1, 0);
			(grid.Children[1] as Label).SetBinding(Label.TextProperty, new Binding("DefinitionName"));


			// Tapping anywhere in this area calls onAddAttachmentClicked with the area itself as
			// sender. Its child order must therefore keep the three hidden labels first.
			var stackLayoutTitle = new StackLayout() { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.Transparent, Padding = new Thickness(0), Spacing = 0, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += onAddAttachmentClicked;
			stackLayoutTitle.GestureRecognizers.Add(tapGestureRecognizer);

			// hidden fields
			var label1 = new Label();
			label1.SetBinding(Label.TextProperty, new Binding("Key"));
			label1.IsVisible = false;
			stackLayoutTitle.Children.Add(label1);

			var label2 = new Label();
			label2.SetBinding(Label.TextProperty, new Binding("DefinitionCode"));
			label2.IsVisible = false;
			stackLayoutTitle.Children.Add(label2);

			var label3 = new Label();
			label3.SetBinding(Label.TextProperty, new Binding("BusinessObjectKeyType"));
			label3.IsVisible = false;
			stackLayoutTitle.Children.Add(label3);

			// ADD legend
			IconView legend = new IconView()
			{

				Margin = new Thickness(19,4),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 32,
				WidthRequest = 32,
				BackgroundColor = Color.Transparent,
				Source = "sm_plus.png"
			};
			// A dynamic resource lets the plus icon's tint follow later changes to "MainColor".
			legend.SetDynamicResource(IconView.ForegroundProperty, "MainColor");
			stackLayoutTitle.Children.Add(legend);

			grid.Children.Add(stackLayoutTitle, 2, 0);


			#endregion

			#region attachement list
			var stackLayout = new StackLayout
			{
				StyleId = "attachmetsLayout",
				Spacing = 0
			};

			stackLayout.Children.Add(grid);

			// Multiple selection is enabled and the items are sorted by DateAddOffset in
			// descending order, so the newest attachment comes first.
			var attachment_listview = new SfListView
			{
				Margin = new Thickness(0, 0, 0, 0),
				SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
				AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.DynamicHeight,
				HeightRequest = Device.RuntimePlatform == Device.iOS ? 42 : 46,
				StyleId = "attachmentsListView",
				Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal,
				DataSource = new Syncfusion.DataSource.DataSource
				{
					SortDescriptors =
					{
						new Syncfusion.DataSource.SortDescriptor
						{
							PropertyName = "DateAddOffset",
							Direction = Syncfusion.DataSource.ListSortDirection.Descending,
						},
					},
				}
			};
			// The list is shown only when HasAttachments is true, and its items come from the
			// row's Attachments.
			attachment_listview.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAttachments"));
			attachment_listview.SetBinding(SfListView.ItemsSourceProperty, new Binding("Attachments"));
			attachment_listview.ItemTapped += onAttachmentTapped;
			// The item template receives this page as root.
			attachment_listview.ItemTemplate = new DataTemplate(new AttachmentItemTemplate { root = this }.LoadDataTemplate);

			stackLayout.Children.Add(attachment_listview);

			#endregion

			return stackLayout;
		}

		#endregion
    }

    /// <summary>
    /// Adds no members. Through it the page derives from EditTaskPageBase, which is the type
    /// onSubTaskTapped checks for before wiring child-page events.
    /// </summary>
    public class ForceBPMTaskEditPageXaml : EditTaskPageBase
    {

    }
}

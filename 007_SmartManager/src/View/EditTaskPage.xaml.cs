/*
 * Shows one task for editing and runs its actions through ViewModel, which belongs to the base
 * page. The constructors build the toolbar and wire view-model events, and the DocumentViewModel
 * constructor also fills the model and sets the done button. OnLoaded adds a subtask button for
 * tasks without a parent and loads details once the user is signed in. Approval runs in this
 * order: onApproveTapped, then an optional form whose submission comes back as a "FormioApproved"
 * message, then approveTask, which may ask for a comment, then approveDocument and
 * onDocumentMoved. Chooser and child pages report back through events that write into ViewModel,
 * and OnDisappearing saves unsaved changes and drops subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using Plugin.CustomFilePicker;
using Plugin.CustomFilePicker.Abstractions;
using Plugin.Media.Abstractions;

using Acr.UserDialogs;

using MimeTypes;

using Common.CoreStandard;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.View;
using Common.CoreStandard.ViewModel;

using Newtonsoft.Json;

using Realms;

using SmartManager.Helpers;
using AttachmentHelper = SmartManager.Helpers.AttachmentHelper;
using SmartManager.Model;
using SmartManager.Model.Result;
using SmartManager.ViewModel;
using SmartManager.Controls;
using SmartManager.Enums;
using SmartManager.Properties;
using AppResources = SmartManager.Properties.Resources;

using SmartManager.View.Base;
using SmartManager.View.Cell;

using Settings = SmartManager.Helpers.Settings;
using Path = System.IO.Path;
using Page = Xamarin.Forms.Page;

namespace SmartManager.View
{
	public partial class EditTaskPage : EditTaskPageXaml
	{
		/// <summary>
		/// Set only by the constructor that takes a DocumentViewModel; it stays null when the page
		/// is built from an id.
		/// </summary>
		DocumentViewModel _docVM;

		/// <summary>
		/// Its text, icon and click handler are switched by refreshDoneBtn between perform and
		/// return-to-work.
		/// </summary>
		ToolbarItem _doneBtn;
		/// <summary>
		/// Created lazily in OnLoaded. The null check there keeps the button from being added twice
		/// when OnLoaded runs again.
		/// </summary>
		ToolbarItem addSubtaskBtn;
        /// <summary>
        /// Added to the toolbar only when the filled view model reports a signature.
        /// </summary>
        ToolbarItem _signatureBtn;

		/// <summary>
		/// Shared by both other constructors through this(). Only the done and more buttons are
		/// added here; the signature and subtask buttons come later.
		/// </summary>
		public EditTaskPage()
		{			
			InitializeComponent();

			On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
			On<iOS>().SetUseSafeArea(true);

            _signatureBtn = new ToolbarItem()
            {
                Text = "Подпись",
                Icon = "signature.png"
            };

            _signatureBtn.Clicked += _signatureBtn_Clicked; ;

			_doneBtn = new ToolbarItem()
			{
				Text = Properties.Resources.Perform,
                Icon = "sm_done_toolbar.png"
            };

			_doneBtn.Clicked += onApproveTapped;

			var moreBtn = new ToolbarItem()
			{
				Text = Properties.Resources.More,
                Icon = "sm_more.png"
			};

            // On iOS all three buttons get the same priority of -1, while other platforms keep the
            // default.
            if(Device.RuntimePlatform == Device.iOS)
            {
                _signatureBtn.Priority = -1;
                moreBtn.Priority = -1;
                _doneBtn.Priority = -1;
            }

			moreBtn.Clicked += onMoreTapped;

			ToolbarItems.Add(_doneBtn);
			ToolbarItems.Add(moreBtn);

			// Scrolls the list to the newest comment after one is added. LastOrDefault gives null
			// when there are no comments.
			ViewModel.CommentAdded += (sender, args) =>
			{
				detailsListView.ScrollTo(ViewModel.Comments.LastOrDefault(), ScrollToPosition.End, true);
			};

			// Clicks on the co-executor and observer rows lead to the same pages as the More menu
			// entries.
			ViewModel.CoExecutorClicked += (sender, args) =>
			{
				onCoExecutorsTapped(sender, args);
			};

			ViewModel.ObserverClicked += (sender, args) =>
			{
				onObserversTapped(sender, args);
			};
		}

        /// <summary>
        /// Shows the MESSAGE entry of the sign-check result in a plain alert.
        /// </summary>
        async void _signatureBtn_Clicked(object sender, EventArgs e)
        {
            var moveState = await this.ViewModel.TaskSignCheck();

            await DisplayAlert(Properties.Resources.Message, moveState["MESSAGE"].ToString(), "OK");
        }

        /// <summary>
        /// IsDocSubTask is set before Fill so it is already in place when Fill runs. The done
        /// button then matches the filled status.
        /// </summary>
        public EditTaskPage(DocumentViewModel vm, bool isSubTask = false): this()
		{
			_docVM = vm;
			ViewModel.IsDocSubTask = isSubTask;
			ViewModel.Fill(vm);

            if(ViewModel.HasSignature)
            {
                // Index 0 puts the signature button before the done button.
                ToolbarItems.Insert(0, _signatureBtn);
            }

            refreshDoneBtn(ViewModel.Status);
		}

		public EditTaskPage(int id): this()
		{
			// The done button keeps its default perform state until loadDetails refreshes it.
			ViewModel.FillSavedDetails(id);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Paired with the Unsubscribe in OnDisappearing, so the editor loses focus on this
			// message only while the page is in view.
			MessagingCenter.Subscribe<ApplicationBase>(Settings.MessagingSubscriber, "UnfocusCommentAction", (sender) =>
			{
				commentEditor.Unfocus();
			});

			// While the page is shown, details reload after every later sign-in as well.
			var currApp = (App)ApplicationBase.Current;
			// Removing the handler before adding it leaves exactly one handler, however often
			// OnAppearing runs.
			currApp.AuthenticationCompleted -= onAuthenticationCompleted;
			currApp.AuthenticationCompleted += onAuthenticationCompleted;
		}

		void onAuthenticationCompleted(object sender, EventArgs args)
		{
			loadDetails();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Unsaved edits are saved whenever the page leaves view, not only when it is closed.
			if (ViewModel.IsChanged)
			{
				ViewModel.Save();
			}

			MessagingCenter.Unsubscribe<ApplicationBase>(Settings.MessagingSubscriber, "UnfocusCommentAction");
			((App)ApplicationBase.Current).AuthenticationCompleted -= onAuthenticationCompleted;
		}

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// The subtask button is offered only when there is no parent task, or its Id is zero
			// or below.
			if (ViewModel.ParentTask == null || ViewModel.ParentTask.Id <= 0)
			{
				if (addSubtaskBtn == null)
				{
					addSubtaskBtn = new ToolbarItem()
					{
						Text = Properties.Resources.AddSubtask,
                        Icon = "subtasks.png"
					};

                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        addSubtaskBtn.Priority = -1;
                    }

					addSubtaskBtn.Clicked += onAddSubtaskTapped;

					// Index 1 places it after whatever sits at index 0, which is the signature
					// button if present and otherwise the done button.
					ToolbarItems.Insert(1, addSubtaskBtn);
				}
			}

			// Without sign-in or loaded properties nothing loads here; onAuthenticationCompleted
			// reloads once sign-in finishes while the page is shown.
			if (Common.CoreStandard.Helpers.Settings.IsAutenticated && Common.CoreStandard.Helpers.Settings.IsPropertiesLoaded)
			{
				loadDetails();
			}
		}

		/// <summary>
		/// Both handlers are removed before one is added, so the button never fires both; removing
		/// a handler that is not attached does nothing. For example, status "+" gives the
		/// return-to-work text, the undo icon and onReturnToWorkTapped, while any other value,
		/// including null or empty, gives perform.
		/// </summary>
		private void refreshDoneBtn(string status)
		{
			_doneBtn.Clicked -= onApproveTapped;
			_doneBtn.Clicked -= onReturnToWorkTapped;

			if (status == "+")
			{
				_doneBtn.Text = Properties.Resources.ReturnToWork;
                _doneBtn.Icon = "sm_undo_toolbar.png";
                _doneBtn.Clicked += onReturnToWorkTapped;
			}
			else
			{
				_doneBtn.Text = Properties.Resources.Perform;
				_doneBtn.Icon = "sm_done_toolbar.png";
				_doneBtn.Clicked += onApproveTapped;
			}
		}

		/// <summary>
		/// Runs fire-and-forget. The button refresh waits for LoadDetails so it reads the reloaded
		/// Status. An ObjectDisposedException from the refresh is caught, so nothing is updated if
		/// the toolbar was disposed while the load was awaited.
		/// </summary>
		private async void loadDetails()
		{
			await ViewModel.LoadDetails();
			try
			{
				refreshDoneBtn(ViewModel.Status);
			}
			catch (ObjectDisposedException ex)
			{
			}
		}

		/// <summary>
		/// Checks the network first. A cancelled pick yields a null file or empty path, which
		/// attachMediaFile ignores.
		/// </summary>
		public async void onAddImageClicked(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
				return;
			}

			var file = await AttachmentHelper.PickMediaFileAsync(this);

			attachMediaFile(file);
		}

		private void attachMediaFile(MediaFile mediaFile)
		{
			string path = mediaFile?.Path;

			if (string.IsNullOrEmpty(path))
				return;

			ViewModel.AddAttachment(mediaFile.Path, null, -1, -1);
		}

		public async void onAddContentClicked(object sender, EventArgs e)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
				return;
			}

			// A cancelled pick returns null and nothing is attached.
			FileData file = await AttachmentHelper.PickFileAsync();

			if (file == null)
				return;

			ViewModel.AddAttachment(file);
		}

		private async void onAttachmentTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			// Checks run in order: signed in, then network, then a tapped item. A failing check
			// stops the method, and only the network check shows an alert.
			if (!Common.CoreStandard.Helpers.Settings.IsAutenticated)
            {
                return;
            }

			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToOpenAttachmentYouNeedNetworkConn, Properties.Resources.Ok);
				return;
			}

			if (e.ItemData == null)
            {
                return;
            }

			AttachmentViewModel attachment = (AttachmentViewModel)e.ItemData;

			// A related attachment opens the related document's attachment page instead of the
			// review/delete menu.
			if (attachment.IsRelated)
			{
				var docAttachments = new EditDocumentTaskAttachmentPage(ViewModel.RelArso, ViewModel.RelKeyValue, ViewModel.RelKidCopy, false);

				await Navigation.PushAsync(docAttachments);
				return;
			}

			string ovvlookBtn = Properties.Resources.Review;
			string deleteBtn = Properties.Resources.Delete;

			// The sheet returns the chosen button's text. Cancel or dismissal matches neither
			// compared string, so nothing happens.
			string action = await DisplayActionSheet(Properties.Resources.AttachMediaFile, Properties.Resources.Cancel, null, new string[] { ovvlookBtn, deleteBtn });

			if (action == ovvlookBtn)
			{
				// OpenAttachment is awaited before a viewer is chosen, and each viewer is handed
				// LocalFilePath.
				await ViewModel.OpenAttachment(attachment);

				// The extension is upper-cased, so "jpg", "Jpeg" and "PNG" all match.
				switch (attachment.FileExt.ToUpper())
				{
					case "JPG":
					case "JPEG":
					case "PNG":
						var imagePage = new ImageViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);

						Device.BeginInvokeOnMainThread(async () =>
						{
							await Navigation.PushModalAsync(imagePage.WithinNavigationPage(false));
						});

						break;
					case "PDF":
						var pdfPage = new PdfViewerPage(attachment.FileName, attachment.TempName, attachment.LocalFilePath);

						Device.BeginInvokeOnMainThread(async () =>
						{
							await Navigation.PushModalAsync(pdfPage.WithinNavigationPage(false));
						});

						break;
					default:


						// Any other type goes to the file picker plugin's OpenFile as a JSON
						// object with FILEPATH and FILENAME keys.
						Dictionary<string, string> dict = new Dictionary<string, string>();

						dict.Add("FILEPATH", attachment.LocalFilePath);
						dict.Add("FILENAME", attachment.FileName);

						CrossFilePicker.Current.OpenFile(JsonConvert.SerializeObject(dict));
						break;
				}
			}
			else if (action == deleteBtn)
			{
				ViewModel.RemoveAttachment(attachment);
			}
		}

		private async void onChooseUserClick(object sender, EventArgs e)
		{
			var page = new ChooseUserPage(ViewModel.AllUsers, Properties.Resources.SpecifyResponsible, Properties.Resources.ResponsibleEllipsis);

			// A null CurrentUser leaves the current performer unchanged.
			page.OnUserChoosed += (o, args) =>
			{
				if (args.CurrentUser != null)
				{
					ViewModel.Performer = args.CurrentUser;
				}
			};

			await Navigation.PushAsync(page);
		}

		private void onChooseDateClick(object sender, EventArgs e)
		{
			// Toggles the picker. An unset plan date (DateTime.MinValue) opens at now plus one
			// day, keeping the current time of day; any other plan date opens as it is.
			if (!dateTimePicker.IsOpen)
			{
				var date = ViewModel.DatePlan;

				dateTimePicker.Date = ViewModel.DatePlan == DateTime.MinValue ? DateTime.Now.AddDays(1) : ViewModel.DatePlan;
				dateTimePicker.IsOpen = true;
			}
			else
				dateTimePicker.IsOpen = false;
		}

		private void onDateSelected(object sender, Common.CoreStandard.Controls.DateSelectedEventArgs e)
		{
			ViewModel.DatePlan = e.Date;
		}

		private void onSpecifyCoExecutorsTapped(object sender, EventArgs e) { openCoExecutorsPage(); }

		private void onCoExecutorsTapped(object sender, EventArgs eventArgs) { openCoExecutorsPage(); }

		private async void openCoExecutorsPage()
		{
			// Opens with the current co-executors preselected.
			ChooseUsersPageModified page = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.CoExecutors, Properties.Resources.SpecifyCoExecutors, Properties.Resources.CoExecutorEllipsis);

			page.OnUsersChoosed += (o, args) =>
			{
				// A null selection keeps the old list. Otherwise the list is replaced by a new
				// collection built from the selection, and HasCoExecutors is recomputed, for
				// example false for an empty selection.
				if (args.SelectedItems != null)
				{
					ViewModel.CoExecutors = new ObservableCollectionFast<User>(args.SelectedItems);

					ViewModel.HasCoExecutors = ViewModel.CoExecutors.Count > 0;
				}
			};

			await Navigation.PushAsync(page);
		}

		private void onSpecifyObserversTapped(object sender, EventArgs e) { openObserversPage(); }

		private void onObserversTapped(object sender, EventArgs eventArgs) { openObserversPage(); }

		private async void openObserversPage()
		{
			ChooseUsersPageModified page = new ChooseUsersPageModified(ViewModel.AllUsers, ViewModel.Observers, Properties.Resources.Notify, Properties.Resources.NotifyEllipsis);

			page.OnUsersChoosed += (o, args) =>
			{
				if (args.SelectedItems != null)
				{
					// Unlike co-executors, the selected list is assigned directly, and
					// HasObservers follows its count.
					ViewModel.Observers = args.SelectedItems;

					ViewModel.HasObservers = ViewModel.Observers.Count > 0;
				}
			};

			await Navigation.PushAsync(page);
		}

		private async void onReturnToWorkTapped(object sender, EventArgs e)
		{
			// Needs the network. TaskToWork runs under a loading dialog, and its result follows
			// the same path as an approval result.
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToReturnTaskToWorkYouNeedNetwork, Properties.Resources.Ok);
				return;
			}

			var moveState = await ViewModel.TaskToWork().ExecuteWithLoading(Properties.Resources.ToWork);

			onDocumentMoved(moveState);
		}

        private async void onApproveTapped(object sender, EventArgs e)
        {
            // Polls every 10 ms for as long as IsBusy stays true, so Form is read only after any
            // running load ends.
            while(ViewModel.IsBusy)
            {
                await Task.Delay(10);
            }

            FormInitializationResult form = ViewModel.Form;

            if (form != null)
            {
                // The subscription ends when FormioPage has sent the submission (the subscriber is
                // the form engine's) or when the form's cancel button removes it.
                MessagingCenter.Unsubscribe<ApplicationBase, string>(Settings.MessagingSubscriber, "FormioApproved");
                // Unsubscribing just before subscribing keeps a single handler across repeated
                // taps. The submission string is handed to approveTask on the main thread.
                MessagingCenter.Subscribe<ApplicationBase, string>(Settings.MessagingSubscriber, "FormioApproved", async (messageSender, submissions) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        approveTask(submissions);
                    });
                    
                });

                // The form is copied field by field into the form engine's own
                // FormInitializationResult type. After a successful submit, the modal form page is
                // popped.
                var page = new FormioEngineStandard.View.FormioPage(new FormioEngineStandard.ViewModel.FormioViewModel
                {
                    Title = Properties.Resources.MakeDesicion,
                    FormInitializationResult = new FormioEngineStandard.Model.FormInitializationResult
                    {
                        Components = form.Components,
                        FormCode = form.FormCode,
                        Properties = form.Properties,
                        Submission = form.Submission,
                        CustomStyles = form.CustomStyles
                    },
                    AfterFormSubmitSuccessAction = setSubmissionResult =>
                    {
                        Device.BeginInvokeOnMainThread(async delegate
                        {
                            await Navigation.PopModalAsync();
                        });
                    }
                });

                // Cancelling drops the subscription, so the task is not approved from this form.
                page.AddCancelButton(null, null, async (objectSender, eventArgs) =>
                {
                    MessagingCenter.Unsubscribe<ApplicationBase, string>(Settings.MessagingSubscriber, "FormioApproved");
                });

                await Navigation.PushModalAsync(page.WithinNavigationPage(false));
            }
            else
            {
                // Without a form, approval goes straight on with no submission.
                approveTask(null);
            }
		}

		private async void approveDocument(object comment, string submissions = null)
		{
			// The comment comes in as an object, from ReasonPage's Reason or an empty string, and
			// is cast to string.
			string _comment = (string)comment;

			// The same loading dialog is passed into ApproveDocument and hidden once its result is
			// back.
			var loading = UserDialogs.Instance.Loading(Properties.Resources.TaskExecuting);

			var moveState = await ViewModel.ApproveDocument(loading, _comment, submissions);

			loading.Hide();

			onDocumentMoved(moveState);
		}

		private async void onDocumentMoved(DocumentMoveResult moveResult)
		{
			// Order matters. Success raises TaskExecuted first, so parent pages update even when
			// this page is about to close. HideDoc then pops the page whether or not the move
			// succeeded. A failure shows its log modally only when the log is not blank. A success
			// that keeps the page reloads details, which also refreshes the done button.
			if (moveResult.Success)
				RaiseTaskExecutedEvent();

			if (moveResult.HideDoc)
			{
				await Navigation.PopAsync();
				return;
			}

			if (!moveResult.Success)
			{
				if (!string.IsNullOrWhiteSpace(moveResult.Log))
				{
					var messagePage = new MessagePage(string.Empty, moveResult.Log);

					messagePage.AddCancelButton();

					await Navigation.PushModalAsync(messagePage.WithinNavigationPage(false));
				}
				return;
			}

			loadDetails();
		}

		#region menu items outclick

		private async void onAddCommentTapped(object sender, EventArgs e)
		{
			// Needs the network. The CommentAdded handler then scrolls to the new comment.
			if (!ApplicationBase.IsNetworkReachable)
			{
				await DisplayAlert(Properties.Resources.OfflineMode, Properties.Resources.ToAddCommentYouNeedNetworkConnect, Properties.Resources.Ok);
				return;
			}
			ViewModel.AddComment();
		}

		private void chooseCaseTapped(object sender, EventArgs e)
		{
			chooseCase();
		}

		private async void chooseCase()
		{
			ChooseCasePage page = new ChooseCasePage();

			page.OnCaseChoosed += (o, args) =>
			{
				// A null case choice leaves the task's case unchanged.
				if (args.SelectedCase != null)
					ViewModel.BindToCase(args.SelectedCase);
			};

			await Navigation.PushAsync(page);
		}

		private async void onMoreTapped(object sender, EventArgs e)
		{
			// Each entry is offered only when it applies. For example, return-to-executor needs
			// IsMy, a Status that is exactly the empty string (null does not match) and IsGenerate
			// false.
			List<string> items = new List<string>();

			if (ViewModel.Case == null)
				items.Add(Properties.Resources.SpecifyCase);

			if (ViewModel.CoExecutors == null || ViewModel.CoExecutors.Count == 0)
				items.Add(Properties.Resources.AddCoexecutors);

			if (ViewModel.Observers == null || ViewModel.Observers.Count == 0)
				items.Add(Properties.Resources.NotifyMore);

			if (ViewModel.AllowEdit)
				items.Add(Properties.Resources.DeleteTask);

			if (ViewModel.IsMy && ViewModel.Status == String.Empty && !ViewModel.IsGenerate)
				items.Add(Properties.Resources.ReturnToExecutor);
            
			if (ViewModel.NeedInitiatorSignature)
				items.Add(Properties.Resources.SignTask);

			// The choice is compared with the same resource strings. Cancel, dismissal or no
			// entries match none of them, so nothing runs.
			var moreResult = await DisplayActionSheet(Properties.Resources.AdditionalActions, Properties.Resources.Cancel, null, items.ToArray());

			if (moreResult == Properties.Resources.SpecifyCase)
			{
				chooseCase();
			}
			else if (moreResult == Properties.Resources.AddCoexecutors)
				openCoExecutorsPage();
			else if (moreResult == Properties.Resources.NotifyMore)
				openObserversPage();
			else if (moreResult == Properties.Resources.DeleteTask)
				deleteTask();
			else if (moreResult == Properties.Resources.ReturnToExecutor)
				returnTask();
			else if (moreResult == Properties.Resources.SignTask)
				signTask();
		}

        async void signTask()
        {
            // Once the sign helper returns, this page is popped.
            await SignHelper.CheckAndSignTask(ViewModel.Id);

            await Navigation.PopAsync();
        }

        private async void returnTask()
		{
			ReasonPage page = new ReasonPage(Properties.Resources.IndicateTheReasonForTheReturn, Properties.Resources.IndicateTheReasonForTheReturn);

			// OnLoaded runs again after a successful return and may reload details, and then the
			// page is popped.
			page.OnReasonAdded += async (o, args) =>
			{
				// On failure the handler does nothing further.
				var result = await ViewModel.ReturnToExecutor(args.Reason);

				if (result.Success)
				{
					OnLoaded();
					await Navigation.PopAsync();
				}
			};

			await Navigation.PushModalAsync(page.WithinNavigationPage(false));
		}

		private async void onAddSubtaskTapped(object sender, EventArgs e)
		{
			// The new task's model gets this task's Id. An existing case is passed on and cannot
			// be changed there.
			var addModel = new AddTaskViewModel(ViewModel.Id);

			if (ViewModel.Case != null)
			{
				addModel.AllowAddCase = false;
				addModel.Case = ViewModel.Case;
			}

			AddTaskPage page = new AddTaskPage(addModel);

			page.AddCancelButton();

			page.TaskAdded += async (o, args) =>
			{
				ViewModel.AddSubtask(args.ViewModel);

                // Waits 200 ms after the model update before calling UpdateView, if the list view
                // has it set.
                await Task.Delay(200);

                detailsListView.UpdateView?.Invoke();
			};

			await Navigation.PushModalAsync(page.WithinNavigationPage(false));
		}

		#endregion

		#region subtask actions

		private void onDetailTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			// Only SubtaskViewModel rows open a page; other rows are ignored.
			var vm = e.Item as SubtaskViewModel;

			if (vm != null)
				onSubTaskTapped(vm);
		}

		private void onSubTaskTapped(SubtaskViewModel vm)
		{
			DocumentViewModel docVm = new DocumentViewModel(vm.AllInfo);

			ContentPage page;

            // A task editor opens when the subtask is not generated and has no Arso, or when its
            // status is "?". An external source matching "C" through Text.CompareEx gets
            // ForceBPMTaskEditPage, other sources get a nested EditTaskPage, and every other case
            // opens the attachment page.
            if ((!docVm.IsGenerate && String.IsNullOrEmpty(docVm.Arso)) || docVm.Status == "?")
            {
                if (!String.IsNullOrEmpty(docVm.ExternalSource) && Text.CompareEx(docVm.ExternalSource, "C"))
                {
                    page = new ForceBPMTaskEditPage(docVm, false);
                }
                else
                {
                    page = new EditTaskPage(docVm, false);
                }
            }
            else
			{
				page = new EditDocumentTaskAttachmentPage(docVm, false);
			}

			// The cast yields null for pages outside EditTaskPageBase, and those get no update
			// handlers.
			var tPage = page as EditTaskPageBase;

			if (tPage != null)
			{
				// Changes, deletions and executions in the child page are copied into this page's
				// subtask list, each followed by a 200 ms wait and a list refresh.
				tPage.ViewModel.TaskChanged += async (obj, args) =>
				{
					ViewModel.UpdateSubtask((EditTaskViewModel)obj);

                    await Task.Delay(200);

                    detailsListView.UpdateView?.Invoke();
				};

				tPage.ViewModel.TaskDeleted += async (o, args) =>
				{
					ViewModel.DeleteSubtask(args.Data);

                    await Task.Delay(200);

                    detailsListView.UpdateView?.Invoke();
				};

				tPage.TaskExecuted += async (sender, args) =>
				{
					ViewModel.UpdateSubtask((EditTaskViewModel)sender);

                    await Task.Delay(200);

                    detailsListView.UpdateView?.Invoke();
				};
			}

			Navigation.PushAsync(page);
		}

		#endregion

		private async void deleteTask()
		{
			// Deletion runs only after confirmation. Success pops the page, and failure shows the
			// server's message, or a generic one when that is empty.
			var confirm = await DisplayAlert(Common.CoreStandard.Properties.Resources.Confirmation, Properties.Resources.DeleteTaskSure, Properties.Resources.Yes, Properties.Resources.No);

			if (!confirm)
				return;

			var result = await ViewModel.DeleteTask().ExecuteWithLoading(Properties.Resources.DeletingTask);

			if (result.Success)
			{
				await Navigation.PopAsync();
			}
			else
			{
				var message = string.IsNullOrEmpty(result.ErrorMessage) ? Properties.Resources.ErrorWhileDeletingTask : result.ErrorMessage;

				ApplicationBase.Current.ShowToast(message);
			}
		}

		private async void OnBaseTaskTapped(object sender, EventArgs e) {
			var documentViewModel = new DocumentViewModel(ViewModel.ParentTask);

			Page page;

			// Same page rule as onSubTaskTapped, applied to the parent task. Because && binds
			// tighter than ||, the grouping matches the explicit parentheses there. The editors
			// get their default second argument here instead of false.
			if (!documentViewModel.IsGenerate && string.IsNullOrEmpty(documentViewModel.Arso) || documentViewModel.Status == "?") {
				if (!string.IsNullOrEmpty(documentViewModel.ExternalSource) && Text.CompareEx(documentViewModel.ExternalSource, "C"))
					page = new ForceBPMTaskEditPage(documentViewModel);
				else
					page = new EditTaskPage(documentViewModel);
			} else {
				page = new EditDocumentTaskAttachmentPage(documentViewModel);
			}

			Navigation.PushAsync(page);
		}

		private async void approveTask(string submissions = null) {
			// Needs the network. When a comment is required, ReasonPage collects it and passes it
			// on together with the form submission; otherwise the comment is empty.
			if (!ApplicationBase.IsNetworkReachable) {
				await DisplayAlert(AppResources.OfflineMode, AppResources.ToApproveTaskYouNeedNetworkConnect, AppResources.Ok);
				return;
			}

			if (ViewModel.NeedComment) {
				var reasonPage = new ReasonPage(AppResources.Result, AppResources.SpecifyResult);
				reasonPage.AddCancelButton();
				reasonPage.OnReasonAdded += (o, args) => { approveDocument(args.Reason, submissions); };
				await Navigation.PushModalAsync(reasonPage.WithinNavigationPage());
			} else
				approveDocument(string.Empty, submissions);
		}

        private void OnLoginSuccess(Common.CoreStandard.ApplicationBase sender)
        {
            // Same effect as the UnfocusCommentAction handler: the comment editor loses focus.
            commentEditor.Unfocus();
        }

        private async void BtnReturn_OnClicked(object o, EventArgs e)
        {
                // Same return flow as returnTask, but the reason page is wrapped with
                // WithinNavigationPage's default argument.
                var page = new ReasonPage(SmartManager.Properties.Resources.IndicateTheReasonForTheReturn, SmartManager.Properties.Resources.IndicateTheReasonForTheReturn);
                page.OnReasonAdded += async (o2, args) =>
                {
                    var res = await ViewModel.ReturnToExecutor(args.Reason);

                    if (res.Success)
                    {
                        OnLoaded();

                        await Navigation.PopAsync();
                    }
                };

                await Navigation.PushModalAsync(page.WithinNavigationPage());
        }
	}

    /// <summary>
    /// Sits between the page and EditTaskPageBase and adds no members of its own.
    /// </summary>
    public class EditTaskPageXaml : EditTaskPageBase
    {
    }
}

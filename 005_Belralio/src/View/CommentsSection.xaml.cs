/*
 * Shows a chat's comments in a list bound to a HubViewModel, with a text entry for writing
 * replies. The constructor installs an "@" suggestion helper and gives the view model delegates
 * that read, clear or set the entry text. OnLoaded refreshes the list and attaches paging that
 * runs when the last element appears. It also subscribes to pushed payloads, which are checked and
 * then inserted into the list by timestamp. OnAppearing and OnDisappearing add and remove the
 * "MessageTapped" and "MessageSent" subscriptions as a pair.
 */
using Common.CoreStandard.ViewModel;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using Common.CoreStandard.Controls;

using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Common.CoreStandard;
using Common.CoreStandard.Interfaces;
using Belralio.Helpers;
using Common.CoreStandard.Tools;
using System.Collections.Generic;

namespace Belralio.View
{
	public partial class CommentsSection : ContentView, ISubscriber
	{
		#region Fields

		/// <summary>
		/// Also the BindingContext; its Elements collection is the data behind MessagesListView.
		/// </summary>
		HubViewModel _viewModel;

		/// <summary>
		/// True while the last element is on screen, as tracked by onMessageAppearing and
		/// onMessageDisappearing; readNewMessages scrolls to newly loaded items only when this is
		/// set.
		/// </summary>
		private bool _toScollOnLoad = false;

		/// <summary>
		/// onIncomingPayload drops every notification while this is false; OnAppearing sets it to
		/// true.
		/// </summary>
		private bool _isPageActive = true;

		/// <summary>
		/// Cleared for good once a LoadPrevious call adds no elements, so paging stops asking for
		/// more.
		/// </summary>
		private bool _isLoadPreviousAllowed = true;

		/// <summary>
		/// Paging is throttled against this time, so a load within 3 seconds of the previous one,
		/// or of construction, is skipped.
		/// </summary>
		private DateTime _lastLoaded = DateTime.Now;

		#endregion

		#region Properties

		public ListView ListView => MessagesListView;

		/// <summary>
		/// Null when Elements is empty.
		/// </summary>
		public object LastMessage => this._viewModel.Elements.LastOrDefault();

		private class CommentsChannelContextHelpViewModel : ChannelHelpViewModel
		{
			public override bool SearchCondition(string messageText)
				=> base.SearchCondition(messageText) && messageText.StartsWith("@");

			public override Task<List<object>> GetSuggestionsInner(string messageText)
			{
				// Splitting on an empty separator array splits on whitespace, so only the last
				// word is looked up; "@ab hi @cd" sends "@cd".
				var requestText = messageText.Split(Array.Empty<char>()).LastOrDefault();
				
				return base.GetSuggestionsInner(requestText);
			}
		}

		#endregion

		#region Constructor

		public CommentsSection (HubViewModel viewModel)
		{
			this.initialize (viewModel);

			this.MessageEntry.ViewModel = new CommentsChannelContextHelpViewModel();
			// Replaces the last whitespace-separated word with the chosen tag's code plus a space,
			// so "hi @c" becomes "hi <code> ". Tabs and newlines in the text become single spaces.
			this.MessageEntry.SuggestionSelected += (sender, selectedItem) => 
			{
				if (!(selectedItem is ChannelTag channelTag))
				{
					return;
				}

				var splitText = this.MessageEntry.TextEntry.Text.Split(Array.Empty<char>());
				splitText[splitText.Length - 1] = channelTag.Code + " ";
				this.MessageEntry.TextEntry.Text = string.Join(" ", splitText);
			};
		}

		void initialize (HubViewModel viewModel)
		{
			// The view model is assigned before InitializeComponent builds the XAML.
			this.BindingContext = this._viewModel = viewModel;

			this.InitializeComponent ();

			this.MessagesListView.ItemTemplate = new DataTemplateSelector()
			{
				Selector = this.onItemAppeared
			}.Template;

			// When the view model pulls the outgoing text, the entry is emptied in the same step.
			this._viewModel.OutGoingMessage = () =>
			{
				var outgoingText = this.MessageEntry.TextEntry.Text;
				this.MessageEntry.TextEntry.Text = string.Empty;
				return outgoingText;
			};

			this._viewModel.SetMessageText = (string newText) =>
			{
				this.MessageEntry.TextEntry.Text = newText;
			};
		}

		#endregion

		#region Methods

		string getOutgoingMessage()
		{
			var outgoingText = this.MessageEntry.TextEntry.Text;
			this.MessageEntry.TextEntry.Text = string.Empty;
			return outgoingText;
		}

		void setMessageText(string newText)
		{
			this.MessageEntry.TextEntry.Text = newText;
		}

		/// <summary>
		/// Each call adds another ItemAppearing handler and another set of subscriptions.
		/// </summary>
		public async Task OnLoaded()
		{
			await this._viewModel.RefreshElements ();

			this.MessagesListView.ItemAppearing += async (sender, args) => 
			{
				using (new Busy (this._viewModel)) 
				{
					this._viewModel.HasComments = this._viewModel.Elements.Count > 0;

					if (!this._isLoadPreviousAllowed)
					{
						return;
					}

					var lastElement = this._viewModel.Elements.LastOrDefault ();
					// Paging starts only when the element that appears is the current last one.
					if (!ReferenceEquals(args.Item, lastElement))
					{
						return;
					}

					if ((DateTime.Now - this._lastLoaded).TotalSeconds <= 3)
					{
						return;
					}
					this._lastLoaded = DateTime.Now;

					var countOfElement = this._viewModel.Elements.Count;
					await this._viewModel.LoadPrevious ();

					// Keeps the element that was last before the load in view at the end.
					if (!(lastElement is null))
					{
						this.MessagesListView.ScrollTo (lastElement, ScrollToPosition.End, false);
					}

					if (countOfElement == this._viewModel.Elements.Count)
					{
						this._isLoadPreviousAllowed = false;
					}
				}
			};

			// The payload callback reaches this view through the weak reference instead of
			// capturing this.
			var weakSelf = new WeakReference(this);

			void onIncomingMessage(ApplicationBase app, NotificationPayload payload) => (weakSelf.Target as CommentsSection).onIncomingPayload(payload);
						
			MessagingCenter.Subscribe<ApplicationBase, NotificationPayload>(weakSelf.Target, "IncomingPayloadReceived", onIncomingMessage);
			// Switching navigation pages removes the payload subscription. The
			// NavigationPageChanged subscription itself stays.
			MessagingCenter.Subscribe<ApplicationBase>(this, "NavigationPageChanged", (sender) =>
			{
				MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
			});
		}

		private void onIncomingPayload(NotificationPayload notification)
		{
			if (!this._isPageActive)
			{
				return;
			}

			// Each check below silently drops the notification if it fails. Every listed payload
			// key must be present.
			if (notification.Action != Actions.MessageIncome || notification.Message == null)
			{
				return;
			}

			object chatId = null;
			// A null Payload makes the ?. expression null, and != true treats that as a missing
			// chat id.
			if (notification.Payload?.TryGetValue ("CHATID", out chatId) != true || chatId == null)
			{
				return;
			}

			var chatIdText = chatId as string;
			if (!Text.CompareEx (this._viewModel.ChatId, chatIdText))
			{
				return;
			}

			if (!notification.Payload.TryGetValue ("TIMESTAMP", out object dateValue))
			{
				return;
			}
			// The timestamp goes through Convert.ToDateTime, which throws on a value it cannot
			// parse, and is then converted to local time.
			var datetime = Convert.ToDateTime (dateValue).ToLocalTime();

			if (!notification.Payload.TryGetValue("MESSAGEID", out object messageIdValue))
			{
				return;
			}

			if (!notification.Payload.TryGetValue("MESSAGE", out object messageValue)) 
			{
				return;
			}

			if (!notification.Payload.TryGetValue("CHANNELCODE", out object channelCodeValue))
			{
				return;
			}

			if (!notification.Payload.TryGetValue("CHANNELNAME", out object channelNameValue))
			{
				return;
			}

			if (!notification.Payload.TryGetValue("ICON", out object iconValue))
			{
				return;
			}

			var message = new MessageViewModel()
			{
				Id = messageIdValue.ToString(),
				TimeStamp = datetime,
				Description = messageValue.ToString(),
				ChannelCode = channelCodeValue.ToString(),
				ChannelName = channelNameValue.ToString(),
				Icon = iconValue.ToString()
			};


			// Walking back from the end, a message whose Id is already present is ignored.
			// Otherwise it goes in front of the nearest element with a later timestamp. With
			// timestamps [5,8,10], a message at 9 is inserted at index 2, giving [5,8,9,10]. If no
			// element is later, it goes to index 0.
			for (var index = this._viewModel.Elements.Count - 1; index >= 0; index--) 
			{
				var vm = this._viewModel.Elements [index];

				if (vm.Id == message.Id)
				{
					return;
				}

				if (!(vm.TimeStamp <= message.TimeStamp)) 
				{
					this._viewModel.Elements.Insert (index, message);
					this.ScrollToTop (false);

					return;
				}
			}

			this._viewModel.Elements.Insert (0, message);
			this.ScrollToTop(false);
		}

		public void OnAppearing ()
		{
			this._isPageActive = true;

			this.readNewMessages ();

			// Subscribed with ApplicationBase.Current as the subscriber; OnDisappearing removes
			// this and "MessageSent" with the same key.
			MessagingCenter.Subscribe<MessageViewModel>(ApplicationBase.Current, "MessageTapped", async (MessageViewModel sender) =>
			{
				if (!(this.Parent is Page page))
				{
					return;
				}

				var action = await page.DisplayActionSheet (BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer);

				var textEntry = this.MessageEntry.TextEntry;

				if (action == BelralioResources.Answer)
				{
					if (!string.IsNullOrEmpty(textEntry.Text))
					{
						// If the entry already begins with the lowercased "@code" mention, nothing
						// is added. Otherwise, for code "AB" and text "hi", the entry becomes
						// "@ab, hi".
						if (textEntry.Text.StartsWith ("@" + sender.ChannelCode?.ToLower (), StringComparison.Ordinal))
						{
							return;
						}
					}
					textEntry.Text = "@" + sender.ChannelCode?.ToLower () + ", " + textEntry.Text;
					textEntry.Unfocus ();
				}
			});

			MessagingCenter.Subscribe<ApplicationBase>(ApplicationBase.Current, "MessageSent", async (ApplicationBase sender) =>
			{
				// Waits 200 ms before clearing and unfocusing the entry.
				await Task.Delay(200);
				this.MessageEntry.TextEntry.Text = string.Empty;
				this.MessageEntry.TextEntry.Unfocus ();
			});
		}

		public void OnDisappearing ()
		{
			MessagingCenter.Unsubscribe<MessageViewModel>(ApplicationBase.Current, "MessageTapped");
			MessagingCenter.Unsubscribe<ApplicationBase>(ApplicationBase.Current, "MessageSent");
		}

		/// <summary>
		/// Declared async void, so callers cannot await it or observe its exceptions. An empty list
		/// loads previous items; otherwise the newer items are loaded.
		/// </summary>
		async void readNewMessages ()
		{
			var previousCount = this._viewModel.Elements.Count;

			if (previousCount == 0)
			{
				await this._viewModel.LoadPrevious (); 
			}
			else
			{
				await this._viewModel.LoadNext ();
			}

			// Scrolls only when the user was viewing the last element and the load changed the
			// count.
			if (this._toScollOnLoad && this._viewModel.Elements.Count != 0 &&  previousCount != this._viewModel.Elements.Count) 
			{
				this.MessagesListView.ScrollTo (this.LastMessage, ScrollToPosition.End, false);
			}

			if (this.LastMessage is Message message) 
			{
				this._viewModel.LastMessage = message.Description;
			}
		}


		public void ScrollToTop (bool animated = true)
		{
			// Nothing to scroll to when the list is empty.
			if (this.LastMessage is null)
			{
				return;
			}

			this.MessagesListView.ScrollTo (this._viewModel.Elements.FirstOrDefault(), ScrollToPosition.Start, animated);
		}


		/// <summary>
		/// Uses the outgoing template only for a MessageViewModel whose ChannelCode matches
		/// Settings.CurrentChannelCode by Text.CompareEx. Every other item, including
		/// non-MessageViewModel items, gets the incoming template.
		/// </summary>
		DataTemplate onItemAppeared(object item)
		{
			if (!(item is MessageViewModel vm))
			{
				return (DataTemplate)Resources ["IncomingDataTemplate"];
			}

			if (!Text.CompareEx (vm.ChannelCode, Settings.CurrentChannelCode))
			{
				return (DataTemplate)Resources ["IncomingDataTemplate"];
			}
			return (DataTemplate)Resources ["OutgoingDataTemplate"];
		}

		void onMessageAppearing (object sender, ItemVisibilityEventArgs arguments)
		{
			if (ReferenceEquals(arguments.Item, this.LastMessage)) 
			{
				this._toScollOnLoad = true;
			}
		}

		void onMessageDisappearing (object sender, ItemVisibilityEventArgs arguments)
		{
			if (ReferenceEquals(arguments.Item, this.LastMessage)) 
			{
				this._toScollOnLoad = false;
			}
		}

		void onItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection lets the same row be selected again.
			this.MessagesListView.SelectedItem = null;
			this.MessageEntry.TextEntry.Unfocus();
		}

		public void UnsubscribeFromMessages()
		{
			MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
		}

		/// <summary>
		/// The finalizer removes the payload subscription as well.
		/// </summary>
		~CommentsSection()
		{
			MessagingCenter.Unsubscribe<ApplicationBase, NotificationPayload>(this, "IncomingPayloadReceived");
		}

		#endregion
	}
}

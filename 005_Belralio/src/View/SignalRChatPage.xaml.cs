/*
 * Chat page that shows and sends the messages of one ChatViewModel. It adds toolbar actions for
 * leaving the chat, notification settings or chat settings. In dialogs with a bot, it loads the
 * bot's command list after loading and turns it into rows of reply buttons. While the page is
 * visible it listens for MessagingCenter events and merges pushed messages into ViewModel.Elements
 * in timestamp order. _isPageActive, _pendingToReread and _toScollOnLoad link the lifecycle
 * overrides, the network handler and the scrolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.Model.Messanger;
using Belralio.Repository;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Belralio.View
{
	public partial class SignalRChatPage : SignalRChatPageXaml
	{
		/// <summary>
		/// Both anchors are null when Elements is empty; they are compared by reference with list
		/// items to decide scrolling.
		/// </summary>
		public object FirstMessage => ViewModel.Elements.FirstOrDefault();
		public object LastMessage => ViewModel.Elements.LastOrDefault();

		/// <summary>
		/// Set false by OnDisappearing; while false, reconnects set _pendingToReread instead of
		/// rereading, and pushed payloads are dropped.
		/// </summary>
		private bool _isPageActive = true;
		public SignalRChatPage()
		{
			Initialize();
		}

		public SignalRChatPage(ChatViewModel chat)
		: base(chat)
		{
			Initialize();
			if (!ViewModel.IsDialog)
			{
				ToolbarItems.Add(new ToolbarItem
				{
					Command = new Command(async () =>
					{
						// DisplayActionSheet returns the tapped button's text, so Cancel or
						// dismissing the sheet ends here without leaving.
						var result = await DisplayActionSheet(Belralio.Resources.BelralioResources.LeaveQuestion, Belralio.Resources.BelralioResources.Cancel, Belralio.Resources.BelralioResources.LeaveChat);
						if (result != Belralio.Resources.BelralioResources.LeaveChat)
						{
							return;
						}

						// The chat is left on the server first; LeftChat is sent and the page
						// popped only when the handler reports no error.
						var requestResult = await ChatRepository.LeaveChat(ViewModel.ChatId, Settings.CurrentChannelCode);
						var handleResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
						{
							RequestResult = requestResult
						});

						if (handleResult.HasError)
						{
							return;
						}

						MessagingCenter.Send(ViewModel, "LeftChat");
						await Navigation.PopAsync();
					}),
					Icon = "ic_exit.png",
					Text = Belralio.Resources.BelralioResources.LeaveChat
				});
			}

			var settingsTlBtn = new ToolbarItem
			{
				Text = Belralio.Resources.BelralioResources.Settings,
				Icon = "more.png"
			};

			if (chat.IsDialog)
			{
				settingsTlBtn.Clicked += async (sender, args) =>
				{
					// The sheet offers one option, the opposite of the current subscription state,
					// so picking it flips IsNotificationSubscribed and Cancel leaves it as it was.
					var changeNotificationStateResult =
						await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
							Belralio.Resources.BelralioResources.Cancel, null,
							ViewModel.IsNotificationSubscribed ? Belralio.Resources.BelralioResources.DoNotReceiveNotifications : Belralio.Resources.BelralioResources.ReceiveNotifications);

					if (changeNotificationStateResult == Belralio.Resources.BelralioResources.DoNotReceiveNotifications)
					{
						ViewModel.IsNotificationSubscribed = false;
					}
					else if (changeNotificationStateResult == Belralio.Resources.BelralioResources.ReceiveNotifications)
					{
						ViewModel.IsNotificationSubscribed = true;
					}
				};
			}
			else
			{
				settingsTlBtn.Clicked += (sender, args) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Navigation.PushAsync(new ChatSettingsPage(ViewModel));
					});
				};
			}
			ToolbarItems.Add(settingsTlBtn);

			// Focusing the text entry switches the view model to its keyboard section.
			MessageEntry.Focused += (sender, args) =>
			{
				ViewModel.KeyboardSectionCommand.Execute(null);
			};
		}

		public List<CommandInfo> CommandInfos { get; set; }

		private void FillOptions(List<List<string>> options)
		{
			// The same list is passed for labels and payloads, so each option button sends its own
			// label text.
			fillStackWithButtons(ButtonsStack, ButtonsScroll, options, options);
		}

		/// <summary>
		/// Builds rows of bot command buttons from CommandInfos, where each inner list is one grid
		/// row. Commands with Row or Column 0 are skipped, and rows are taken in Row order.
		/// </summary>
		private void FillCommandButtons()
		{
			if (CommandInfos == null || !CommandInfos.Any())
			{
				CommandButtonsStack.Children.Clear();
				return;
			}
			var commandIndex = 0;
			CommandInfo lastRowCommand = null;
			var optionNames = new List<List<string>>();
			var options = new List<List<string>>();
			foreach (var commandInfo in CommandInfos.OrderBy(command => command.Row).Where(commandInfo => commandInfo.Row != 0 && commandInfo.Column != 0))
			{
				if (commandInfo.Arguments == null || commandInfo.Arguments.All(string.IsNullOrEmpty))
				{
					// A new Row starts a new inner list at the end, and later commands with the
					// same Row reuse that index.
					if (lastRowCommand == null || lastRowCommand.Row != commandInfo.Row)
					{
						commandIndex = optionNames.Count;
						lastRowCommand = commandInfo;
					}
					if (optionNames.Count == commandIndex || optionNames[commandIndex] == null)
					{
						optionNames.Insert(commandIndex, new List<string>());
						options.Insert(commandIndex, new List<string>());
					}

					// Column is 1-based, so Column - 1 must not exceed the row's current count,
					// because List.Insert throws past the end.
					optionNames[commandIndex].Insert(commandInfo.Column - 1, commandInfo.Info ?? "");
					options[commandIndex].Insert(commandInfo.Column - 1, "/" + commandInfo.Code);
				}
				else
				{
					// A command with arguments gets its own row holding just the command, then one
					// row per argument. For example, Code "pay", Info "Pay" and Arguments
					// ["10","20"] give rows "Pay", "Pay 10" and "Pay 20", which send "/pay", "/pay
					// 10" and "/pay 20".
					optionNames.Add(new List<string>());
					options.Add(new List<string>());
					var optionNamesArray = optionNames.LastOrDefault();
					var optionsArray = options.LastOrDefault();
					if (!optionNamesArray.Any())
					{
						optionNamesArray.Add(commandInfo.Info ?? "");
						optionsArray.Add("/" + commandInfo.Code);
					}
					else
					{
						optionNames.LastOrDefault()?.Insert(commandInfo.Column - 1, commandInfo.Info ?? "");
						options.LastOrDefault()?.Insert(commandInfo.Column - 1, "/" + commandInfo.Code);
					}
					foreach (var argument in commandInfo.Arguments)
					{
						optionNames.Add(new List<string>());
						optionNames.LastOrDefault()?.Add(commandInfo.Info + " " + argument);
						options.Add(new List<string>());
						options.LastOrDefault()?.Add("/" + commandInfo.Code + " " + argument);
					}
				}
			}
			fillStackWithButtons(CommandButtonsStack, CommandButtonsScroll, optionNames, options);
		}

		/// <summary>
		/// Turns each inner list into a two-column Grid in buttonsStack, with optionNames giving
		/// the labels and options the text sent on tap.
		/// </summary>
		private void fillStackWithButtons(StackLayout buttonsStack, VisualElement buttonScroll, IReadOnlyList<List<string>> optionNames, List<List<string>> options)
		{
			buttonsStack.Children.Clear();
			if (options == null || !options.Any())
			{
				buttonsStack.Children.Clear();
				return;
			}
			// Each row takes 45 units up to three rows, then the height is capped. Two rows give
			// 90, and five rows give 135 with scrolling.
			buttonScroll.HeightRequest = optionNames.Count <= 3 ? optionNames.Count * 45 : 135;
			for (var i = 0; i < optionNames.Count; i++)
			{
				var optionNameArray = optionNames[i];
				Grid grid = new Grid
				{
					VerticalOptions = LayoutOptions.Fill,
					HorizontalOptions = LayoutOptions.Fill
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				var column = 0;
				for (var j = 0; j < optionNameArray.Count; j++)
				{
					var button = new Button
					{
						Text = optionNameArray[j],
						BackgroundColor = Color.FromHex("#E4E7EB"),
						TextColor = Color.FromHex("#65676A")
					};
					if (Device.RuntimePlatform == Device.iOS)
					{
						button.HeightRequest = 35;
					}
					else
					{
						button.HeightRequest = 40;
					}
					// The copies give each closure its own indices, because the loop variables i
					// and j are shared across iterations and would hold their final values when
					// tapped.
					var innerI = i;
					var innerJ = j;
					// options is read at tap time, so the list must not be changed after the
					// buttons are built.
					button.Command = new Command(() => { ViewModel.SendMessage(options[innerI][innerJ]); });
					button.BindingContext = ViewModel;
					grid.Children.Add(button, column++, 0);
					// A lone button spans both columns so it fills the row.
					if (optionNameArray.Count == 1)
					{
						Grid.SetColumnSpan(button, 2);
					}
				}
				buttonsStack.Children.Add(grid);
			}
			MessageEntry.TextEntry.Unfocus();
		}

		/// <summary>
		/// Setup shared by both constructors. It runs after InitializeComponent so the named
		/// controls exist.
		/// </summary>
		private void Initialize()
		{
			InitializeComponent();
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			ViewModel.IsSignalR = true;
			ViewModel.IsMessageAnswerSwitcherVisible = false;

			MessagesListView.ItemTemplate = new DataTemplateSelector
			{
				Selector = OnItemAppeared
			}.Template;

			// The section buttons are 40 tall by default and 30 on iOS. Android also fixes their
			// width at 40.
			var difVal = 40;

			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					difVal = 30;
					break;
				case Device.Android:
					ButtonsSectionButton.WidthRequest =
					BarcodeSectionButton.WidthRequest =
					CommandSectionButton.WidthRequest =
					KeyboardSectionButton.WidthRequest = 40;
					break;
			}

			ButtonsSectionButton.HeightRequest =
			BarcodeSectionButton.HeightRequest =
			CommandSectionButton.HeightRequest =
			KeyboardSectionButton.HeightRequest = difVal;

			// The view model reads and writes the entry text through these delegates, so it gets
			// the current text at call time.
			ViewModel.OutGoingMessage = () => MessageEntry.TextEntry.Text;
			ViewModel.SetMessageText = newText => MessageEntry.TextEntry.Text = newText;

			if (ViewModel.IsDialog)
			{
				// Dialogs keep the first bot member so that OnLoaded can fetch its command list.
				_botChannel = ViewModel.Members.FirstOrDefault(channel => channel.IsBot);				
			}
			else
			{
				MessageEntry.ContextHelpEnabled = false;
			}
		}

		ChatMemberViewModel _botChannel;

		/// <summary>
		/// Runs as async void after a half-second delay, so exceptions are not observed by the
		/// caller.
		/// </summary>
		protected override async void OnLoaded()
		{
			base.OnLoaded();
			await Task.Delay(TimeSpan.FromSeconds(0.5));
			// Pull-to-refresh loads the previous page when there is more data. It then scrolls to
			// the message that was first before loading, so the view stays where the user was.
			MessagesListView.RefreshCommand = new Command(async () =>
			{
				var message = FirstMessage;
				MessagesListView.IsRefreshing = true;
				if (ViewModel.HasMoreData)
				{
					await ViewModel.LoadPrevious();
				}
				MessagesListView.IsRefreshing = false;
				MessagesListView.ScrollTo(message, ScrollToPosition.Start, false);
			});

			if (_botChannel != null)
			{
				ViewModel.IsMessageAnswerSwitcherVisible = true;
				var commandContextHelpViewModel = new CommandHelpViewModel(_botChannel.Code);
				MessageEntry.ViewModel = commandContextHelpViewModel;
				// Asking for suggestions with the "/" prefix fills the helper's command list,
				// which becomes CommandInfos for FillCommandButtons.
				await commandContextHelpViewModel.GetSuggestionsInner("/");

				CommandInfos = commandContextHelpViewModel.CommandInfos;

				MessageEntry.SuggestionSelected += (sender, selectedItem) =>
				{
					if (selectedItem is CommandInfo commandInfo)
					{
						// A chosen suggestion is sent at once as "/Code", and the entry is then
						// cleared of context and unfocused.
						ViewModel.SendMessage("/" + commandInfo.Code);
					}
					MessageEntry.ViewModel.ClearContext();
					MessageEntry.TextEntry.Unfocus();
				};
				ViewModel.RefreshCommandState();
			}
			else
			{
				MessageEntry.ContextHelpEnabled = false;
			}
			// This subscription is made here rather than in OnAppearing, so it survives
			// OnDisappearing and is removed only by the finalizer. A reconnect while hidden is
			// deferred through _pendingToReread.
			MessagingCenter.Subscribe<ApplicationBase, bool>(this, "NetworkReachableChanged", (sender, isConnected) =>
			{
				if (isConnected)
				{
					if (_isPageActive)
					{
						readNewMessages(false);
					}
					else
					{
						_pendingToReread = true;
					}
				}
			});
		}
		protected override void OnAppearing()
		{
			// _pendingToReread starts true, so the first appearance loads the messages.
			scrollToBottom(true);
			_isPageActive = true;
			base.OnAppearing();
			
			if (_pendingToReread)
			{
				readNewMessages(false);
				_pendingToReread = false;				
			}

			// Every subscription here has a matching Unsubscribe in OnDisappearing. Both lists
			// must stay in step, or handlers pile up on each appearance.
			MessagingCenter.Subscribe<ChatViewModel>(this, "ShowCommandButtons", model => { Device.BeginInvokeOnMainThread(FillCommandButtons); });

			MessagingCenter.Subscribe<MessageViewModel>(this, "MessageTapped", async model =>
			{
				string result;
				// Own messages in a bot dialog offer Delete. Everything else offers Answer.
				if (model.ChannelCode.CompareEx(Settings.CurrentChannelCode) && ViewModel.IsDialog)
				{
					if (ViewModel.Members.Any(member => member.IsBot))
					{
						result = await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
						Belralio.Resources.BelralioResources.Cancel, Belralio.Resources.BelralioResources.Delete);
					}
					else
					{
						result = await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
						Belralio.Resources.BelralioResources.Cancel, null, Belralio.Resources.BelralioResources.Answer);
					}
				}
				else
				{
					result = await DisplayActionSheet(Belralio.Resources.BelralioResources.ChooseAction,
					Belralio.Resources.BelralioResources.Cancel, null, Belralio.Resources.BelralioResources.Answer);
				}

				if (result == Belralio.Resources.BelralioResources.Delete)
				{
					// The message is removed locally only after the server deletion succeeds.
					var deleteResult = await MessagesRepository.DeleteMessage(model.ChatId, model.Id);
					var handleResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
					{
						RequestResult = deleteResult
					});

					if (handleResult.HasError)
					{
						return;
					}

					ViewModel.Elements.Remove(model);
				}
				else if(result == Belralio.Resources.BelralioResources.Answer &&
						!(MessageEntry.TextEntry.Text ?? string.Empty).StartsWith("@" + model.ChannelCode?.ToLower()))
				{
					// Prefixes a lowercase mention unless the text already starts with it. For
					// example, channel "Ops" and text "hi" give "@ops, hi".
					MessageEntry.TextEntry.Text = "@" + model.ChannelCode?.ToLower() + ", " + MessageEntry.TextEntry.Text;
					MessageEntry.TextEntry.Unfocus();
				}
			});

			MessagingCenter.Subscribe<ChatViewModel>(this, "MessageSent", sender =>
			{
				MessageEntry.TextEntry.Text = string.Empty;
				MessageEntry.TextEntry.Unfocus();
			});

			MessagingCenter.Subscribe<ChatViewModel>(this, "ScrollChatToBottom", sender =>
			{
				scrollToBottom(false);
			});

			MessagingCenter.Subscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved", (sender, options) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					FillOptions(options);
				});
			});
			MessagingCenter.Subscribe<ApplicationBase, Uri>(this, "IncomingUrl", async (sender, uri) =>
			{
				var query = HttpUtility.ParseQueryString(uri.Query);
				// A "sendmessage" link fills and focuses the entry only when it carries content
				// and a chatId equal to this chat. The half-second delay runs before the UI
				// update.
				if (uri.Host.CompareEx("sendmessage"))
				{
					if (query.TryGetValue("content", out var content)
						&& query.TryGetValue("chatId", out var chatId)
						&& chatId == ViewModel.ChatId)
					{
						await Task.Delay(TimeSpan.FromSeconds(0.5));
						Device.BeginInvokeOnMainThread(() =>
						{
							MessageEntry.TextEntry.Text = content;
							MessageEntry.TextEntry.Focus();
						});
					}
				}
			});
		}

		private bool _pendingToReread = true;
		/// <summary>
		/// Refreshes the messages and keeps the list pinned to the bottom where needed, then copies
		/// the last message's text and time to the view model.
		/// </summary>
		private async void readNewMessages(bool firstLaunch)
		{
			var previousCount = ViewModel.Elements.Count;
			var toScroll = firstLaunch || previousCount == 0;
			// Before the refresh, previousCount still equals Count, so this scroll happens only on
			// firstLaunch with a non-empty list.
			if (ViewModel.Elements.Count != 0 && (toScroll || (_toScollOnLoad && previousCount != ViewModel.Elements.Count)))
			{
				scrollToBottom(firstLaunch);
			}
			await ViewModel.RefreshElements();
			// After the refresh it scrolls if the list was empty before, on first launch, or if
			// the last message was on screen and new items arrived. For example, 5 items growing
			// to 7 while the bottom is visible scrolls down.
			if(ViewModel.Elements.Count != 0 && (toScroll || (_toScollOnLoad && previousCount != ViewModel.Elements.Count)))
			{
				Device.BeginInvokeOnMainThread(() => { scrollToBottom(firstLaunch); });
			} 
			var lastMessage = LastMessage as MessageViewModel;
			if (lastMessage != null)
			{
				ViewModel.LastMessageText = lastMessage.Description;
				ViewModel.LastMessageTimeStamp = lastMessage.TimeStamp;
				ViewModel.HasMessages = true;
			}
			else
			{
				// HasMessages is false when the list is empty or its last item is not a
				// MessageViewModel.
				ViewModel.HasMessages = false;
			}
		}

		/// <summary>
		/// True while the last message is on screen. The appearing and disappearing handlers keep
		/// it current so that refreshes follow the bottom only when the user was already there.
		/// </summary>
		bool _toScollOnLoad;
		void scrollToBottom(bool isFirstLaunch)
		{
			if (LastMessage != null)
			{
				// Scrolling is animated except on first launch.
				MessagesListView.ScrollTo(LastMessage, ScrollToPosition.Start, !isFirstLaunch);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			_isPageActive = false;
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ShowCommandButtons");
			MessagingCenter.Unsubscribe<MessageViewModel>(this, "MessageTapped");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
			MessagingCenter.Unsubscribe<ChatViewModel>(this, "ScrollChatToBottom");
			MessagingCenter.Unsubscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved");
			MessagingCenter.Unsubscribe<ApplicationBase, Uri>(this, "IncomingUrl");
		}

		/// <summary>
		/// Adds a pushed message to this chat's list. It returns early when the page is inactive,
		/// the action is not MessageIncome, the chat id differs, or any required payload key is
		/// missing.
		/// </summary>
		protected override void OnIncomingPayload(NotificationPayload notification)
		{
			base.OnIncomingPayload(notification);
			if(!_isPageActive)
			{
				return;
			}
			if (notification.Action != Actions.MessageIncome || notification.Message == null)
			{
				return;
			}
			object chatId = null;
			if (notification.Payload?.TryGetValue("CHATID", out chatId) != true || chatId == null)
			{
				return;
			}

			var chatIdString = chatId as string;
			if (!ViewModel.ChatId.CompareEx(chatIdString))
			{
				return;
			}
			
			if (!notification.Payload.TryGetValue("TIMESTAMP", out var timeStampStr))
			{
				return;
			}
			// Convert.ToDateTime throws on an unparsable value. Messages older than LastRefresh
			// are dropped.
			var timeStamp = Convert.ToDateTime(timeStampStr);
			if (timeStamp < ViewModel.LastRefresh)
			{
				return;
			}
			if (!notification.Payload.TryGetValue("MESSAGEID", out var messageIdStr))
			{
				return;
			}
			if (!notification.Payload.TryGetValue("MESSAGE", out var messageStr))
			{
				return;
			}
			if (!notification.Payload.TryGetValue("CHANNELCODE", out var channelCodeStr))
			{
				return;
			}
			if (!notification.Payload.TryGetValue("CHANNELNAME", out var channelNameStr))
			{
				return;
			}
			var imageUrl = string.Empty;
			if (notification.Payload.TryGetValue("ICON", out var icon))
			{
				imageUrl = icon.ToString();
			}
			var messageModel = new MessageViewModel
			{
				Id = messageIdStr.ToString(),
				TimeStamp = timeStamp,
				Description = messageStr.ToString(),
				ChannelCode = channelCodeStr.ToString(),
				ChannelName = channelNameStr.ToString(),
				Icon = imageUrl
			};

			// The command state is applied before the duplicate check, so it is processed even
			// when the message is already listed.
			if (notification.Payload.TryGetValue("COMMANDRESULT", out var commandResult))
			{
				var vm = JsonConvert.DeserializeObject<CommandRequestResult>(commandResult.ToString(), new Common.CoreStandard.Converters.JsonDateTimeConverter());
				ViewModel.ProcessCommandState(vm);
			}

			// Inserts before the first element with a later timestamp and returns on a matching Id
			// found first. For example, with 10:00, 10:05 and 10:10, a new 10:07 message lands at
			// index 2.
			for (var index = 0; index < ViewModel.Elements.Count; index++)
			{
				var chatMessage = ViewModel.Elements[index];
				if (chatMessage.Id == messageModel.Id)
				{
					//this message is already in the list - ignore
					return;
				}

				if (chatMessage.TimeStamp <= messageModel.TimeStamp)
				{
					continue;
				}
				ViewModel.Elements.Insert(index, messageModel);
				scrollToBottom(false);
				return;
			}
			ViewModel.Elements.Add(messageModel);
			scrollToBottom(false);
		}

		DataTemplate OnItemAppeared(object item)
		{
			// Messages from the current channel use the outgoing template. Anything else,
			// including items that are not MessageViewModel, uses the incoming template.
			return item is MessageViewModel message && message.ChannelCode.CompareEx(Settings.CurrentChannelCode)
				? (DataTemplate)Resources["OutgoingDataTemplate"]
				: (DataTemplate)Resources["IncomingDataTemplate"];
		}

		void OnMessageAppearing(object sender, ItemVisibilityEventArgs arguments)
		{
			if (arguments.Item == LastMessage)
			{
				_toScollOnLoad = true;
			}
		}

		void OnMessageDisappearing(object sender, ItemVisibilityEventArgs arguments)
		{
			if (arguments.Item == LastMessage)
			{
				_toScollOnLoad = false;
			}
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection keeps rows from staying highlighted and lets the same row be
			// selected again.
			MessagesListView.SelectedItem = null;
			MessageEntry.TextEntry.Unfocus();
		}

		~SignalRChatPage()
		{
			// Removes the network subscription from OnLoaded, the only one OnDisappearing leaves
			// in place.
			MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "NetworkReachableChanged");
		}
	}
}

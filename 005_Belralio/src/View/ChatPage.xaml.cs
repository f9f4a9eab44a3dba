/*
 * Chat screen that shows a chat's messages, lets the user send text, pick reply buttons or bot
 * commands, answer or delete messages, and leave the chat. The constructors call Initialize, which
 * builds the XAML controls, picks message templates and gives the view model delegates to read and
 * write the entry text. OnLoaded then wires pull-to-refresh for older messages and, when the chat
 * has a bot member, loads its command list into CommandInfos for the command buttons. OnAppearing
 * subscribes to MessagingCenter messages from the view models and the application, and
 * OnDisappearing removes the same subscriptions. A push notification for this chat that is not
 * older than the last refresh reloads messages through readNewMessages.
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
using Belralio.ViewModel;
using Belralio.Helpers;
using Plugin.LocalNotifications;
using Belralio.ViewModel.ContextHelp;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using ApplicationBase = Common.CoreStandard.ApplicationBase;

namespace Belralio.View
{
    public partial class ChatPage : ChatPageXaml
    {
        /// <summary>
        /// Cleared in OnDisappearing and set in OnAppearing; OnIncomingPayload ignores
        /// notifications while it is false.
        /// </summary>
        private bool _isPageActive = true;
        /// <summary>
        /// True while the last message row is on screen (see
        /// onMessageAppearing/onMessageDisappearing), so new messages only auto-scroll the list
        /// when the user is already at the bottom.
        /// </summary>
        private bool _toScollOnLoad;
        /// <summary>
        /// First bot member of a dialog, found in Initialize; when set, OnLoaded enables bot
        /// command help and the answer switcher.
        /// </summary>
        private ChatMemberViewModel _botChannel;

        /// <summary>
        /// Null when the chat has no elements; the refresh command uses it to keep the user's place
        /// after older messages are prepended.
        /// </summary>
        public object FirstMessage => ViewModel.Elements.FirstOrDefault();

        /// <summary>
        /// Null when the list is empty; used as the scroll target and to detect whether the bottom
        /// row is visible.
        /// </summary>
        public object LastMessage => ViewModel.Elements.LastOrDefault();

        /// <summary>
        /// Default constructor. 
        /// </summary>
        public ChatPage()
        {
            Initialize();
        }

        /// <summary>
        /// Full constructor.
        /// </summary>
        /// <param name="chat"> Chat to display. </param>
        public ChatPage(ChatViewModel chat) : base(chat)
        {
            // Must run before the toolbar setup below, because it builds the controls and the view
            // model state those handlers use.
            Initialize();

            if (!ViewModel.IsDialog)
            {
                ToolbarItems.Add(new ToolbarItem()
                {
                    Command = new Command(async () =>
                    {
                        // LeaveChat is passed as the destructive button, so only that choice
                        // continues; Cancel or dismissing the sheet returns.
                        var result = await DisplayActionSheet(BelralioResources.LeaveQuestion, BelralioResources.Cancel,
                            BelralioResources.LeaveChat);
                        if (result != BelralioResources.LeaveChat)
                            return;

                        var responce = await ChatRepository.LeaveChat(Settings.CurrentChannelCode, ViewModel.ChatId);

                        // On an error result the page stays open and no "LeftChat" message is
                        // sent.
                        var handledResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
                        {
                            RequestResult = responce
                        });
                        if (handledResult.HasError)
                            return;

                        // Listeners get the view model of the chat that was left before the page
                        // is popped.
                        MessagingCenter.Send(ViewModel, "LeftChat");
                        await Navigation.PopAsync();
                    }),
                    Icon = "ic_exit.png",
                    Text = BelralioResources.LeaveChat
                });
            }

            var toolbarItem = new ToolbarItem()
            {
                Text = Belralio.Resources.BelralioResources.Settings,
                Icon = "more.png"
            };

            // Dialogs get a notification on/off sheet in place of the settings page; the sheet
            // only offers the opposite of the current IsNotificationSubscribed value.
            if (chat.IsDialog)
            {
                toolbarItem.Clicked += async (sender, args) =>
                {
                    var action = await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, ViewModel.IsNotificationSubscribed
                                                              ? BelralioResources.DoNotReceiveNotifications
                                                              : BelralioResources.ReceiveNotifications);
                    if (action == BelralioResources.DoNotReceiveNotifications)
                    {
                        ViewModel.IsNotificationSubscribed = false;
                    }
                    else if (action == BelralioResources.ReceiveNotifications)
                    {
                        ViewModel.IsNotificationSubscribed = true;
                    }
                };
            } else
            {
                toolbarItem.Clicked += (sender, args) =>
                {
                    // Pushed on the main thread, since the click handler reaches Navigation from
                    // an event callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new ChatSettingsPage(ViewModel));
                    });

                };
            }

            ToolbarItems.Add(toolbarItem);

            // Focusing the text entry switches the view model to the keyboard section.
            MessageEntry.Focused += (sender, args) =>
            {
                ViewModel.KeyboardSectionCommand.Execute(null);
            };
        }

        /// <summary>
        /// Filled in OnLoaded from the bot's "/" suggestions; read by fillCommandButtons when
        /// "ShowCommandButtons" arrives.
        /// </summary>
        public List<CommandInfo> CommandInfos
        {
            get;
            set;
        }

        private void fillOptions(List<List<string>> options)
        {
            // Reply buttons send exactly their caption, so the same lists serve as captions and as
            // sent texts.
            fillStackWithButtons(ButtonsStack, ButtonsScroll, options, options);
        }

        private void fillCommandButtons()
        {
            // With no commands the old buttons are removed rather than kept.
            if (CommandInfos == null || CommandInfos.Any() == false)
            {
                CommandButtonsStack.Children.Clear();
                return;
            }

            var i = 0;
            CommandInfo lastRowCommand = null;

            var options = new List<List<string>>();
            var optionNames = new List<List<string>>();

            // OrderBy is stable, so commands in the same row keep their list order; Row 0 or
            // Column 0 entries are dropped.
            foreach (var commandInfo in CommandInfos
                .OrderBy(command => command.Row)
                .Where(commandInfo => commandInfo.Row != 0 && commandInfo.Column != 0))
            {
                // Commands without real arguments share one line per Row; commands with arguments
                // get lines of their own below.
                if (commandInfo.Arguments == null || commandInfo.Arguments.All(string.IsNullOrEmpty))
                {
                    // A new Row starts a new line at the current end of the list and remembers
                    // that row's first command.
                    if (lastRowCommand == null || lastRowCommand.Row != commandInfo.Row)
                    {
                        i = options.Count;
                        lastRowCommand = commandInfo;
                    }

                    if (  options.Count == i || options[i] == null )
                    {
                        options.Insert( i, new List<string>());
                        optionNames.Insert( i, new List<string>());
                    }

                    // Column is 1-based and clamped to the line's length; e.g. columns 2 then 1 on
                    // an empty line insert at 0 then 0, giving [col1, col2]. Captions hold Info,
                    // sent texts hold "/" + Code.
                    options[i].Insert(Math.Min(commandInfo.Column - 1, options[i].Count), $"{commandInfo.Info ?? ""}");
                    optionNames[i].Insert(Math.Min(commandInfo.Column - 1, optionNames[i].Count), $"/{commandInfo.Code}");
                }
                else
                {
                    // A command with arguments gets a line with its own button, then one line per
                    // argument; e.g. Code "pay" with arguments "10" and "20" sends "/pay", "/pay
                    // 10" and "/pay 20".
                    options.Add(new List<string>());
                    optionNames.Add(new List<string>());
                    
                    var optionsForLine = options.LastOrDefault();
                    var optionNamesForLine = optionNames.LastOrDefault();

                    // Если это первый агумент, то сначала добавляем сам командный вариант.
                    if (optionsForLine.Any() == false)
                    {
                        optionsForLine.Add($"{commandInfo.Info ?? ""}");
                        optionNamesForLine.Add($"/{commandInfo.Code}");
                    }
                    else
                    {
                        options.LastOrDefault().Insert(commandInfo.Column - 1, $"{commandInfo.Info ?? ""}");
                        optionNames.LastOrDefault().Insert(commandInfo.Column - 1, $"/{commandInfo.Code}");
                    }

                    foreach (var argument in commandInfo.Arguments)
                    {
                        options.Add(new List<string>());
                        options.LastOrDefault().Add($"{commandInfo.Info} {argument}");

                        optionNames.Add(new List<string>());
                        optionNames.LastOrDefault().Add($"/{commandInfo.Code} {argument}");
                    }
                }
            }
            // Captions (options) go in as the third argument and the "/"-prefixed texts to send as
            // the fourth.
            fillStackWithButtons(CommandButtonsStack, CommandButtonsScroll, options, optionNames);
        }

        /// <summary>
        /// The third argument gives each button's caption and the fourth the text it sends; both
        /// are indexed by the same line and position.
        /// </summary>
        private void fillStackWithButtons(StackLayout buttonsStack, VisualElement buttonScroll,
            IReadOnlyList<List<string>> optionNames, List<List<string>> options)
        {
            buttonsStack.Children.Clear();

            if (options?.Any() != true)
            {
                buttonsStack.Children.Clear();
                return;
            }

            // 45 units per line up to three lines, then capped at 135; e.g. 2 lines give 90, 5
            // lines give 135.
            buttonScroll.HeightRequest = optionNames.Count <= 3 ? optionNames.Count * 45 : 135;

            for (var i = 0; i < optionNames.Count; i++)
            {
                var optionNameLine = optionNames[i];

                // One grid per line with two equal star columns.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.Fill
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var columnIndex = 0;
                for (var j = 0; j < optionNameLine.Count; j++)
                {
                    var button = new Button()
                    {
                        Text = optionNameLine[j],
                        BackgroundColor = Color.FromHex("#E4E7EB"),
                        TextColor = Color.FromHex("#65676A"),
                    };

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        button.HeightRequest = 35;
                    }
                    else
                    {
                        button.HeightRequest = 40;
                    }

                    // Copies of the loop counters, because a lambda capturing i or j directly
                    // would see their final values when the button is tapped.
                    int innerI = i;
                    int innerJ = j;

                    button.Command = new Command(() =>
                    {
                        ViewModel.SendMessage(options[innerI][innerJ]);
                    });

                    button.BindingContext = ViewModel;
                    grid.Children.Add(button, columnIndex++, 0);

                    // A lone button stretches across both columns.
                    if (optionNameLine.Count == 1)
                    {
                        Grid.SetColumnSpan(button, 2);
                    }
                }
                buttonsStack.Children.Add(grid);
            }

            // Taking focus off the entry lets the keyboard close so the new buttons are visible.
            MessageEntry.TextEntry.Unfocus();

        }

        private void Initialize()
        {
            // Must come first: every named control used below is created here.
            InitializeComponent();

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            // Hidden until OnLoaded finds a bot member.
            ViewModel.IsMessageAnswerSwitcherVisible = false;
            // Each message item gets its template from onItemAppeared (incoming or outgoing).
            MessagesListView.ItemTemplate = new DataTemplateSelector { Selector = onItemAppeared }.Template;

            // Section buttons are 40 high by default, 30 on iOS; Android also fixes their width at
            // 40.
            var buttonsHeight = 40;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    buttonsHeight = 30;
                    break;
                case Device.Android:
                    KeyboardSectionButton.WidthRequest = ButtonsSectionButton.WidthRequest = BarcodeSectionButton.WidthRequest = CommandSectionButton.WidthRequest = 40;
                    break;
            }
            KeyboardSectionButton.HeightRequest = ButtonsSectionButton.HeightRequest = BarcodeSectionButton.HeightRequest = CommandSectionButton.HeightRequest = buttonsHeight;

            // The view model reads and sets the entry text through these delegates instead of
            // touching the control.
            ViewModel.OutGoingMessage = () => MessageEntry.TextEntry.Text;
            ViewModel.SetMessageText = newText => MessageEntry.TextEntry.Text = newText;

            if (ViewModel.IsDialog)
            {
                _botChannel = ViewModel.Members.FirstOrDefault(channel => channel.IsBot);
            }
            else
            {
                // Context help (command suggestions) is only for dialogs; OnLoaded turns it off
                // again for dialogs without a bot.
                MessageEntry.ContextHelpEnabled = false;
            }

        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // Waits half a second after load before wiring the list and the bot command help.
            await Task.Delay(TimeSpan.FromSeconds(0.5));

            MessagesListView.RefreshCommand = new Command(async () =>
            {
                // Captured before loading so the list can scroll back to the message that was on
                // top; when HasMoreData is false the spinner is just shown and cleared.
                var message = FirstMessage;

                MessagesListView.IsRefreshing = true;
                if (ViewModel.HasMoreData)
                    await ViewModel.LoadPrevious();
                MessagesListView.IsRefreshing = false;
                MessagesListView.ScrollTo(message, ScrollToPosition.Start, false);
            });

            if (_botChannel != null)
            {
                ViewModel.IsMessageAnswerSwitcherVisible = true;
                var commandContextHelpViewModel = new CommandHelpViewModel(_botChannel.Code);
                MessageEntry.ViewModel = commandContextHelpViewModel;

                // Asking for suggestions for "/" fetches the bot's full command list, which is
                // then kept for the command buttons.
                await commandContextHelpViewModel.GetSuggestionsInner("/");
                CommandInfos = commandContextHelpViewModel.CommandInfos;

                // Choosing a suggestion sends "/" + its Code at once; other item types only clear
                // the help context and the focus.
                MessageEntry.SuggestionSelected += (sender, selectedItem) =>
                {
                    if (selectedItem is CommandInfo commandInfo)
                    {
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
        }

        protected override void OnAppearing()
        {
            // Jumps to the newest message without animation each time the page shows.
            scrollToBottom(true);

            base.OnAppearing();
            _isPageActive = true;

            // Every subscription here is removed in OnDisappearing, so handlers only run while the
            // page is visible.
            MessagingCenter.Subscribe<ChatViewModel>(this, "ShowCommandButtons", (model) =>
            {
                Device.BeginInvokeOnMainThread(fillCommandButtons);
            });

            MessagingCenter.Subscribe<MessageViewModel>(this, "MessageTapped", async (model) =>
            {
                // Messages from other channels, or any message outside a dialog, offer Answer;
                // your own message in a dialog with a bot offers Delete as the destructive button;
                // in a dialog without a bot it offers Answer.
                var tappedOption = !model.ChannelCode.CompareEx(Settings.CurrentChannelCode) || !ViewModel.IsDialog
                    ? await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer)
                    :
                    (ViewModel.Members.Any(member => member.IsBot)
                        ? await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, BelralioResources.Delete)
                        : await DisplayActionSheet(BelralioResources.ChooseAction, BelralioResources.Cancel, null, BelralioResources.Answer));


                if (tappedOption == BelralioResources.Delete)
                {
                    var result =
                        await MessagesRepository.DeleteMessage(model.ChatId, model.Id);
                    var handledResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
                    {
                        RequestResult = result
                    });
                    // On a failed delete the message stays in the list.
                    if (handledResult.HasError)
                        return;
                    ViewModel.Elements.Remove(model);
                }
                else if (tappedOption == BelralioResources.Answer)
                {
                    // Adds the lowercase "@channel, " prefix only once; e.g. code "ABC" and text
                    // "hi" becomes "@abc, hi", and tapping Answer again changes nothing.
                    if (!(MessageEntry.TextEntry.Text ?? string.Empty).StartsWith($"@{model.ChannelCode?.ToLower()}"))
                    {
                        MessageEntry.TextEntry.Text = $"@{model.ChannelCode?.ToLower()}, {MessageEntry.TextEntry.Text}";
                        MessageEntry.TextEntry.Unfocus();
                    }
                }
            });

            MessagingCenter.Subscribe<ChatViewModel>(this, "MessageSent", (sender) =>
            {
                // Clears and unfocuses the entry after the view model reports a send.
                MessageEntry.TextEntry.Text = string.Empty;
                MessageEntry.TextEntry.Unfocus();
            });

            MessagingCenter.Subscribe<ChatViewModel>(this, "ScrollChatToBottom", (sender) =>
            {
                scrollToBottom(false);
            });

            MessagingCenter.Subscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved",
                (sender, options) =>
                {
                    Device.BeginInvokeOnMainThread(() => fillOptions(options));
                });

            // Handles "sendmessage" links only when both content and chatId are present and chatId
            // equals this chat's id; the user confirms in an alert before anything is sent.
            MessagingCenter.Subscribe<ApplicationBase, Uri>(this, "IncomingUrl",
                async (sender, uri) =>
                {
                    Dictionary<string, string> parameters = HttpUtility.ParseQueryString(uri.Query);
                    if (!uri.Host.CompareEx("sendmessage"))
                        return;

                    if (parameters.TryGetValue("content", out string content)
                        && parameters.TryGetValue("chatId", out string chatId)
                        && chatId == ViewModel.ChatId)
                    {
                        await Task.Delay(TimeSpan.FromSeconds(0.5));
                        if (await DisplayAlert(BelralioResources.Message, content, BelralioResources.Send, BelralioResources.Cancel))
                            ViewModel.SendMessage(content);
                    }
                });
        }

        /// <summary>
        /// async void: callers do not wait for it.
        /// </summary>
        private async void readNewMessages(bool firstLaunch)
        {
            var previousCount = ViewModel.Elements.Count;
            // Scrolling is forced on first launch or when the list was empty.
            var toScroll = firstLaunch || previousCount == 0;

            if (ViewModel.Elements.Count != 0)
            {
                // Before the refresh the count has not changed yet, so this jump only happens on
                // first launch.
                if (toScroll || _toScollOnLoad && previousCount != ViewModel.Elements.Count)
                {
                    scrollToBottom(firstLaunch);
                }
            }

            await ViewModel.RefreshElements();

            if (ViewModel.Elements.Count != 0)
            {
                // After the refresh it also scrolls when the last row was visible and new items
                // arrived, on the main thread.
                if (toScroll || _toScollOnLoad && previousCount != ViewModel.Elements.Count)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        scrollToBottom(firstLaunch);
                    });
                }
            }

            // Updates the chat's summary from the newest element; if it is not a message, or the
            // list is empty, HasMessages is cleared.
            if (LastMessage is MessageViewModel message)
            {
                ViewModel.LastMessageText = message.Description;
                ViewModel.LastMessageTimeStamp = message.TimeStamp;
            }
            else
            {
                ViewModel.HasMessages = false;
            }
        }

        private void scrollToBottom(bool isFirstLaunch)
        {
            if (LastMessage != null)
            {
                // Animated except on first launch.
                MessagesListView.ScrollTo(LastMessage, ScrollToPosition.Start, !isFirstLaunch);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _isPageActive = false;
            // Each Unsubscribe uses the same type arguments and message name as its Subscribe; a
            // mismatch would leave the handler in place.
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "ShowCommandButtons");
            MessagingCenter.Unsubscribe<MessageViewModel>(this, "MessageTapped");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "ScrollChatToBottom");
            MessagingCenter.Unsubscribe<ChatViewModel, List<List<string>>>(this, "ButtonsRecieved");
            MessagingCenter.Unsubscribe<ApplicationBase, Uri>(this, "IncomingUrl");
        }

        protected override void OnIncomingPayload(NotificationPayload notification)
        {
            base.OnIncomingPayload(notification);
            if (!_isPageActive)
                return;

            // Only new-message notifications that carry a CHATID matching this chat continue.
            if (notification.Action != Actions.MessageIncome)
                return;

            object chatIdFromPayload = null;
            if (!(notification.Payload?.TryGetValue("CHATID", out chatIdFromPayload) ?? false))
            {
                return;
            }

            if (chatIdFromPayload == null)
                return;

            string chatIdFromPayloadValue = chatIdFromPayload as string;
            if (!ViewModel.ChatId.CompareEx(chatIdFromPayloadValue))
                return;

            // The local notification is cancelled because the chat it refers to is already open.
            CrossLocalNotifications.Current.Cancel(notification.Id);

            object timeStampFromPayload = null;
            if (!(notification.Payload?.TryGetValue("TIMESTAMP", out timeStampFromPayload)
                ?? false))
            {
                return;
            }

            // Notifications older than the view model's last refresh are skipped, since those
            // messages are already loaded; the payload time is converted to local time before
            // comparing.
            if (Convert.ToDateTime(timeStampFromPayload).ToLocalTime() < ViewModel.LastRefresh)
                return;

            readNewMessages(false);
        }

        private DataTemplate onItemAppeared(object item)
        {
            // Only messages whose channel matches the current user's channel use the outgoing
            // template; anything else, including non-message items, is incoming.
            if (!(item is MessageViewModel message) ||
                !message.ChannelCode.CompareEx(Settings.CurrentChannelCode))
            {
                return (DataTemplate)Resources["IncomingDataTemplate"];
            }
            else
            {
                return (DataTemplate)Resources["OutgoingDataTemplate"];
            }
        }

        private void onMessageAppearing(object sender, ItemVisibilityEventArgs arguments)
        {
            // Reference comparison with the current last element marks the bottom as visible.
            if (arguments.Item == LastMessage)
            {
                _toScollOnLoad = true;
            }
        }

        private void onMessageDisappearing(object sender, ItemVisibilityEventArgs arguments)
        {
            if (arguments.Item == LastMessage)
            {
                _toScollOnLoad = false;
            }
        }

        private void onItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps no row highlighted; the entry also loses focus.
            MessagesListView.SelectedItem = null;
            MessageEntry.TextEntry.Unfocus();
        }
    }

    /// <summary>
    /// Non-generic page base that ties the chat page to ChatViewModel; both constructors pass
    /// straight to BelralioContentPageBase.
    /// </summary>
    public class ChatPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        public ChatPageXaml()
        {
        }

        public ChatPageXaml(ChatViewModel viewModel) : base(viewModel)
        {
        }
    }
}

/*
 * Keeps one chat's list-row data and its conversation, and drives sending and bot interaction.
 * Sending adds a local message first, then calls MessagesRepository, using TryExecuteCommand when
 * a dialog has a bot member, and removes the message again if the request handler reports an
 * error. A bot's answer goes through ProcessCommandState, which inserts its messages by time
 * stamp, picks the keyboard and opens at most one input section through showSection. History pages
 * come through LoadPrevious and LoadNext, and the page is reached through the OutGoingMessage and
 * SetMessageText delegates and MessagingCenter messages sent with this view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.Model.Messanger;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Belralio.View;
using Xamarin.Forms;

namespace Belralio.ViewModel
{
    /// <summary>
    /// A chat: its row in the chat list and its conversation, kept oldest first, with the input
    /// sections a bot asks for.
    /// </summary>
    public class ChatViewModel : ReversedTimelineViewModelBase<MessageViewModel>, ITimeEntity, IAwaitingMessageSender
    {
        /// <summary>
        /// Null until set; while it is blank, SendMessage does nothing and LoadPrevious and
        /// LoadNext return an empty list without a request.
        /// </summary>
        private string _chatId;
        private string _theme;
        private string _icon;
        private string _iconUrl;
        private bool _isDialog;
        /// <summary>
        /// Starts empty; the Chat constructor replaces it with one entry per chat member.
        /// </summary>
        private ObservableCollectionFast<ChatMemberViewModel> _members = new ObservableCollectionFast<ChatMemberViewModel>();
        /// <summary>
        /// Backing field of IsNotificationSubscribed, written directly wherever the server call in
        /// the setter must not run.
        /// </summary>
        private bool _isNotificationSubscribed;
        private string _lastMessageText;
        private DateTime _lastMessageTimeStamp;
        private bool _hasMessages;
        /// <summary>
        /// Starts at the default keyboard; bot answers switch it to text or numeric, and Finish
        /// resets it.
        /// </summary>
        private Keyboard _keyboard = Keyboard.Default;
        private bool _isMessageAnswerSwitcherVisible;
        private bool _isKeyboardButtonVisible;
        private bool _isButtonsButtonVisible;
        private bool _isBarcodeButtonVisible;
        private bool _isCommandButtonVisible;
        private bool _isButtonsSectionVisible;
        private bool _isCommandButtonsSectionVisible;
        private bool _isBarcodeSectionVisible;
        private Command _keyboardSectionCommand;
        private Command _buttonsSectionCommand;
        private Command _commandSectionCommand;
        private Command _barcodeSectionCommand;
        private Command _barcodeCommand;
        private Command _sendCommand;
        private Command _openChatCommand;
        private Command _checkForDelete;

        /// <summary>
        /// Set by the page to read and replace the text of the message entry.
        /// </summary>
        public Func<string> OutGoingMessage;

        public Action<string> SetMessageText;

        public string ChatId
        {
            get => _chatId;
            set => SetPropertyChanged(ref _chatId, value);
        }

        public string Theme
        {
            get => _theme;
            set
            {
                // Title follows the theme, so the page header shows the chat's name.
                SetPropertyChanged(ref _theme, value);
                Title = value;
            }
        }

        public string Icon
        {
            get => _icon;
            set
            {
                SetPropertyChanged(ref _icon, value);
                // An empty icon falls back to the local profile.png; otherwise the name is passed
                // through GetContentFileUrl.
                IconUrl = string.IsNullOrEmpty(_icon) ? "profile.png" : _icon.GetContentFileUrl();
            }
        }

        public string IconUrl
        {
            get => _iconUrl;
            set => SetPropertyChanged(ref _iconUrl, value);
        }

        public bool IsDialog
        {
            get => _isDialog;
            set => SetPropertyChanged(ref _isDialog, value);
        }

        public ObservableCollectionFast<ChatMemberViewModel> Members
        {
            get => _members;
            set => SetPropertyChanged(ref _members, value);
        }

        /// <summary>
        /// Setting it subscribes or unsubscribes the current channel on the server; a failed call
        /// puts the flag back.
        /// </summary>
        public bool IsNotificationSubscribed
        {
            get => _isNotificationSubscribed;
            set
            {
                // The server is called only when SetPropertyChanged returns true; the call is not
                // awaited, so the flag shows the new value until a failure puts it back.
                if (SetPropertyChanged(ref _isNotificationSubscribed, value))
                    changeNotificationsSubscription(value);
            }
        }

        public string LastMessageText
        {
            get => _lastMessageText;
            set => SetPropertyChanged(ref _lastMessageText, value);
        }

        public DateTime LastMessageTimeStamp
        {
            get => _lastMessageTimeStamp;
            set => SetPropertyChanged(ref _lastMessageTimeStamp, value);
        }

        public bool HasMessages
        {
            get => _hasMessages;
            set => SetPropertyChanged(ref _hasMessages, value);
        }

        /// <summary>
        /// Exposes the last message time as the ITimeEntity time.
        /// </summary>
        public DateTime Time => LastMessageTimeStamp;

        public bool IsAwaitingMessageResult { get; set; }

        public bool IsSignalR { get; set; }

        public Keyboard Keyboard
        {
            get => _keyboard;
            set => SetPropertyChanged(ref _keyboard, value);
        }

        public bool IsMessageAnswerSwitcherVisible
        {
            get => _isMessageAnswerSwitcherVisible;
            set => SetPropertyChanged(ref _isMessageAnswerSwitcherVisible, value);
        }

        public bool IsKeyboardButtonVisible
        {
            get => _isKeyboardButtonVisible;
            set => SetPropertyChanged(ref _isKeyboardButtonVisible, value);
        }

        public bool IsButtonsButtonVisible
        {
            get => _isButtonsButtonVisible;
            set => SetPropertyChanged(ref _isButtonsButtonVisible, value);
        }

        public bool IsBarcodeButtonVisible
        {
            get => _isBarcodeButtonVisible;
            set => SetPropertyChanged(ref _isBarcodeButtonVisible, value);
        }

        public bool IsCommandButtonVisible
        {
            get => _isCommandButtonVisible;
            set => SetPropertyChanged(ref _isCommandButtonVisible, value);
        }

        public bool IsButtonsSectionVisible
        {
            get => _isButtonsSectionVisible;
            set => SetPropertyChanged(ref _isButtonsSectionVisible, value);
        }

        public bool IsCommandButtonsSectionVisible
        {
            get => _isCommandButtonsSectionVisible;
            set => SetPropertyChanged(ref _isCommandButtonsSectionVisible, value);
        }

        public bool IsBarcodeSectionVisible
        {
            get => _isBarcodeSectionVisible;
            set => SetPropertyChanged(ref _isBarcodeSectionVisible, value);
        }

        /// <summary>
        /// Each command is built on first read and cached in its field. Returning to the keyboard
        /// closes every section and also hides the keyboard button itself.
        /// </summary>
        public Command KeyboardSectionCommand => _keyboardSectionCommand ?? (_keyboardSectionCommand = new Command(() => showSection(false, false, false)));

        public Command ButtonsSectionCommand => _buttonsSectionCommand ?? (_buttonsSectionCommand = new Command(() => showSection(true, false, false)));

        public Command CommandSectionCommand => _commandSectionCommand ?? (_commandSectionCommand = new Command(() =>
        {
            showSection(false, true, false);
            // ShowCommandButtons is sent with this view model as sender, after the section is
            // already open.
            MessagingCenter.Send(this, "ShowCommandButtons");
        }));

        public Command BarcodeSectionCommand => _barcodeSectionCommand ?? (_barcodeSectionCommand = new Command(() => showSection(false, false, true)));

        /// <summary>
        /// Opens the camera scanner; the scanned text is sent as a message.
        /// </summary>
        public Command BarcodeCommand => _barcodeCommand ?? (_barcodeCommand = new Command(async () =>
        {
            var page = new BarcodeScanPage();
            // Scanned text goes through SendMessage, so blank scans are dropped by the same checks
            // as typed text.
            page.Scanned += SendMessage;
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
        }));

        /// <summary>
        /// Without an OutGoingMessage delegate the text is null and SendMessage returns at once.
        /// </summary>
        public Command SendCommand => _sendCommand ?? (_sendCommand = new Command(() => SendMessage(OutGoingMessage?.Invoke())));

        public Command OpenChatCommand => _openChatCommand ?? (_openChatCommand = new Command(() => MessagingCenter.Send(this, "OpenChatAction")));

        public Command CheckForDelete => _checkForDelete ?? (_checkForDelete = new Command(async () =>
        {
            // Only a confirmed answer sends DeleteChat; this class deletes nothing itself.
            if (await UserDialogs.Instance.ConfirmAsync(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
                MessagingCenter.Send(this, "DeleteChat");
        }));

        public ChatViewModel()
        {
            // Any change that leaves at least one message sets State to Normal; emptying the list
            // leaves State as it was.
            Elements.CollectionChanged += (sender, arguments) =>
            {
                if (Elements.Count > 0)
                    State = HubsState.Normal;
            };
        }

        /// <summary>
        /// A dialog without a theme is shown with the name and icon of the other member.
        /// </summary>
        public ChatViewModel(Chat chat) : this()
        {
            ChatId = chat.Id;
            IsDialog = chat.IsDialog;
            // Written to the field, not the property, so building the view model does not call the
            // subscription service.
            _isNotificationSubscribed = chat.IsNotificationSubscribed;
            LastMessageText = chat.LastMessage;
            LastMessageTimeStamp = chat.LastMessageTimeStamp;
            // A chat counts as having messages when it has last-message text or a time stamp other
            // than DateTime.MinValue.
            HasMessages = !string.IsNullOrEmpty(chat.LastMessage) || chat.LastMessageTimeStamp != DateTime.MinValue;
            // A null member list gives an empty Members collection.
            Members = new ObservableCollectionFast<ChatMemberViewModel>((chat.Members?.Members ?? new List<ChatChannel>()).Select(member => new ChatMemberViewModel(member)));
            // Picks the first member whose code does not match the current channel code by
            // CompareEx; for a themed chat or a group, other stays null and the chat's own theme
            // and icon are used.
            var other = IsDialog && string.IsNullOrEmpty(chat.Theme)
                ? Members.FirstOrDefault(member => !member.Code.CompareEx(Settings.CurrentChannelCode))
                : null;
            Theme = other?.Name ?? chat.Theme;
            Icon = other?.Icon ?? chat.Icon;
        }

        /// <summary>
        /// Shows the message at once and completes it from the reply. In a dialog with a bot the
        /// text goes to the bot as a command: "/code args" names the command.
        /// </summary>
        public async void SendMessage(string text)
        {
            // Blank text or a chat without an id sends nothing and adds no message.
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(ChatId))
                return;
            // The scope spans every await below, so it is disposed only after the reply is handled
            // or the message removed.
            using (new AwaitingMessageResult(this))
            {
                // The local message carries the current channel as its sender until the reply
                // supplies the server's id and time.
                var channel = Settings.CurrentChannel;
                var message = new MessageViewModel
                {
                    ChatId = ChatId,
                    ChannelCode = channel.Code,
                    ChannelName = channel.Name,
                    Icon = channel.Icon,
                    Description = text,
                    TimeStamp = DateTime.Now
                };
                // Added before the request so the message shows at once; the row's last text and
                // time update at the same moment.
                Elements.Add(message);
                LastMessageText = text;
                LastMessageTimeStamp = message.TimeStamp;
                HasMessages = true;
                MessagingCenter.Send(this, "MessageSent");
                MessagingCenter.Send(this, "ScrollChatToBottom");

                // Only a dialog is checked for a bot; in a group chat every text goes through
                // Send.
                var bot = IsDialog ? Members.FirstOrDefault(member => member.IsBot) : null;
                AddMessageResult result;
                // Stays null for a plain send, so the ProcessCommandState call at the end returns
                // at once.
                CommandRequestResult commandResult = null;
                if (bot != null)
                {
                    // The command code is the first word after the slash: "/report week 3" gives
                    // "report"; text without a leading slash gives null, and "/" alone gives an
                    // empty code.
                    var commandCode = text.StartsWith("/") ? text.Substring(1).Split(' ')[0] : null;
                    result = commandResult = await MessagesRepository.TryExecuteCommand(Settings.CurrentChannelCode, bot.Code, commandCode, ChatId, text);
                }
                else
                {
                    result = await MessagesRepository.Send(Settings.CurrentChannelCode, ChatId, text);
                }

                // On error the local message is removed again, while LastMessageText and
                // LastMessageTimeStamp keep the sent text and time.
                if (RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                {
                    Elements.Remove(message);
                    return;
                }
                // A reply without a message keeps the local time stamp and leaves Id unset.
                if (result?.Message != null)
                {
                    message.Id = result.Message.Id;
                    message.TimeStamp = LastMessageTimeStamp = result.Message.TimeStamp;
                }
                ProcessCommandState(commandResult);
            }
        }

        /// <summary>
        /// Applies a bot's answer: the messages it carries, the keyboard it asks for and its option
        /// buttons.
        /// </summary>
        public void ProcessCommandState(CommandRequestResult result)
        {
            if (result == null)
                return;
            // Both the answer and a forwarded message go through addMessage, so ones already shown
            // with the same id are skipped.
            addMessage(result.Message);
            addMessage(result.Forward);
            // Message types not listed leave Keyboard and the barcode button as they were; a
            // barcode request keeps the current keyboard.
            switch (result.MessageType)
            {
                case MessageTypes.TextRequest:
                    Keyboard = Keyboard.Text;
                    break;
                case MessageTypes.IntegerRequest:
                case MessageTypes.DecimalRequest:
                    Keyboard = Keyboard.Numeric;
                    break;
                case MessageTypes.BarcodeRequest:
                    IsBarcodeButtonVisible = true;
                    break;
                case MessageTypes.Finish:
                    Keyboard = Keyboard.Default;
                    IsBarcodeButtonVisible = false;
                    break;
            }
            // Null Options give false, since null == true is false.
            IsButtonsButtonVisible = result.Options?.Any() == true;
            // With options they are sent to the page and the buttons section opened; without, an
            // open buttons section closes back to the keyboard, while a command or barcode section
            // stays open.
            if (IsButtonsButtonVisible)
            {
                MessagingCenter.Send(this, "ButtonsRecieved", result.Options);
                showSection(true, false, false);
            }
            else if (IsButtonsSectionVisible)
            {
                showSection(false, false, false);
            }
        }

        /// <summary>
        /// Restores the bot's last state for this chat when the conversation opens.
        /// </summary>
        public async void RefreshCommandState()
        {
            // Unlike SendMessage, the bot is looked for in any chat, not only in dialogs.
            var bot = Members.FirstOrDefault(member => member.IsBot);
            if (bot == null)
                return;
            // The command button shows only when the bot has at least one command; a null reply
            // hides it.
            IsCommandButtonVisible = (await ChatRepository.RetrieveCommands(Settings.CurrentChannelCode, bot.Code))?.Commands?.Any() == true;
            // A null last result leaves the input state unchanged.
            ProcessCommandState(await MessagesRepository.RetrieveLastCommandResult(ChatId));
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadPrevious(DateTime dateTime)
        {
            if (string.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            var requestResult = await MessagesRepository.GetPrevious(Settings.CurrentChannelCode, ChatId, dateTime);
            // A page size of zero or a full page means more may follow: page size 20 with 20
            // messages gives true, 20 with 7 gives false; a null message list leaves HasMoreData
            // unchanged.
            if (requestResult?.Messages != null)
                HasMoreData = requestResult.PageSize == 0 || requestResult.PageSize == requestResult.Messages.Count;
            return getMessageViewModels(requestResult?.Messages);
        }

        protected override async Task<IEnumerable<MessageViewModel>> LoadNext(DateTime dateTime)
        {
            if (string.IsNullOrWhiteSpace(ChatId))
                return new List<MessageViewModel>();
            // Unlike LoadPrevious, loading newer messages never changes HasMoreData.
            var requestResult = await MessagesRepository.GetNext(Settings.CurrentChannelCode, ChatId, dateTime);
            return getMessageViewModels(requestResult?.Messages);
        }

        private static List<MessageViewModel> getMessageViewModels(IEnumerable<Message> messages)
        {
            // A null message list gives an empty list rather than null.
            return messages?.Select(message => new MessageViewModel(message)).ToList() ?? new List<MessageViewModel>();
        }

        /// <summary>
        /// Inserts a message by time unless a message with its id is already shown.
        /// </summary>
        private void addMessage(Message message)
        {
            // A message whose id is already in Elements is not added twice.
            if (message == null || Elements.Any(element => element.Id == message.Id))
                return;
            var index = Elements.Count;
            // Walks back from the end past newer messages so the list stays oldest first: with
            // 10:00, 10:05 and 10:10 shown, a 10:07 message stops at index 2 and lands before
            // 10:10. An equal time inserts after the existing message.
            while (index > 0 && Elements[index - 1].TimeStamp > message.TimeStamp)
                index--;
            Elements.Insert(index, new MessageViewModel(message));
            MessagingCenter.Send(this, "ScrollChatToBottom");
        }

        private void showSection(bool buttons, bool commands, bool barcode)
        {
            // Callers open at most one section at a time; the keyboard button shows whenever any
            // section covers the keyboard, so the user can get back to it.
            IsButtonsSectionVisible = buttons;
            IsCommandButtonsSectionVisible = commands;
            IsBarcodeSectionVisible = barcode;
            IsKeyboardButtonVisible = buttons || commands || barcode;
        }

        private async void changeNotificationsSubscription(bool subscribe)
        {
            var result = await (subscribe
                ? ChatRepository.SubscribeNotifications(Settings.CurrentChannelCode, ChatId)
                : ChatRepository.UnSubscribeNotifications(Settings.CurrentChannelCode, ChatId));
            // A null reply counts as failure without going to the request handler; the field is
            // reset directly and the change raised by name, so the setter does not call the server
            // again.
            if (result == null || RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
            {
                _isNotificationSubscribed = !subscribe;
                SetPropertyChanged(nameof(IsNotificationSubscribed));
            }
        }
    }
}

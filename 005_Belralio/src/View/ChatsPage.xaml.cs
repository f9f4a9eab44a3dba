/*
 * Keeps a list of chats in step with the rest of the app through MessagingCenter. Once the page
 * has loaded, it waits briefly, refreshes the list and then subscribes to messages that refresh,
 * reorder or remove entries. Incoming notifications for a chat already in the list update that
 * chat's last message and are sent back out as "MessageReceived", so the same handler moves the
 * chat to the top. Tapping a chat opens a cached chat page, and a toolbar item opens chat
 * creation.
 */
using Common.CoreStandard;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belralio.Helpers;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Belralio.ViewModel;
using Xamarin.Forms;
using Convert = System.Convert;
using Common.CoreStandard.Tools;

namespace Belralio.View
{
    public partial class ChatsPage
    {
        /// <summary>
        /// A new two-entry list is built each time the property is read.
        /// </summary>
        protected override List<MainBaseContentPage.TipInfo> Tips => new List<MainBaseContentPage.TipInfo>
        {
            new MainBaseContentPage.TipInfo() { Title = BelralioResources.ChatsCaps, Description = BelralioResources.DescriptionChat },
            new MainBaseContentPage.TipInfo() { Title = BelralioResources.ChatBotsCaps, Description = BelralioResources.DescriptionChatBot }
        };


        public ChatsPage()
        {
            InitializeComponent();

            // Every path clears the selection, so the same chat can be tapped again later.
            ChatsListView.ItemSelected += (sender, arguments) =>
            {
                // Clearing the selection can raise this event again with a null item, which ends
                // here.
                if (!(arguments.SelectedItem is ChatViewModel chatViewModel))
                {
                    ChatsListView.SelectedItem = null;
                    return;
                }

                Page existedPage = Navigation.NavigationStack.LastOrDefault();

                // When the top page is already a SignalRChatPage, no second chat page is pushed on
                // top of it.
                if (existedPage != null && existedPage is SignalRChatPage)
                {
                    ChatsListView.SelectedItem = null;
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The page comes from the cache, indexed by the selected view model.
                    Navigation.PushAsync(ChatPageCache.Instance[chatViewModel]);
                });

                ChatsListView.SelectedItem = null;
            };


            ToolbarItem toolBarItem = new ToolbarItem
            {
                Text = BelralioResources.Search,
                Icon = "plus.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };

            toolBarItem.Clicked += addChat;
            ToolbarItems.Add(toolBarItem);
        }

        protected override async void OnLoaded()
        {
            base.OnLoaded();
            // Subscriptions are made only after the delay and the first refresh, so messages sent
            // before then are not handled here.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            await ViewModel.RefreshElements();

            // "ChatCreated" has two subscriptions with different argument types; the bool form
            // refreshes only when its flag is true.
            MessagingCenter.Subscribe<ApplicationBase>(this, "ChatCreated", async sender =>
            {
                await ViewModel.RefreshElements();
            });
            
            MessagingCenter.Subscribe<ApplicationBase, bool>(this, "ChatCreated", async (sender, isConnected) =>
            {
                if (isConnected)
                {
                    await ViewModel.RefreshElements();
                }
            });

            // An entry with the same ChatId is replaced by the sender instance, which goes to
            // index 0.
            MessagingCenter.Subscribe<ChatViewModel>(this, "MessageSent", (sender) =>
            {
                ChatViewModel existedChat = ViewModel.Elements.FirstOrDefault(p => p.ChatId == sender.ChatId);
                if (existedChat != null)
                {
                    ViewModel.Elements.Remove(existedChat);
                }

                ViewModel.Elements.Insert(0, sender);
            });

            MessagingCenter.Subscribe<ChatViewModel>(this, "MessageReceived", (sender) =>
            {
                // Unlike "MessageSent", this removes the sender itself rather than matching by
                // ChatId; Insert then puts it first whether or not it was removed.
                ViewModel.Elements.Remove(sender);
                ViewModel.Elements.Insert(0, sender);
            });

            MessagingCenter.Subscribe<ChatViewModel>(this, "DeleteChat", async (sender) =>
            {
                // The server delete runs first, and the list entry is removed only when the
                // handler reports no error.
                RequestResult requestResult = await ChatRepository.DeleteChat(Settings.CurrentChannelCode, sender.ChatId);
                RequestHandlingResult result = Common.CoreStandard.Tools.RequestHandler.HandleRequestResult(new RequestHandlingParameters
                {
                    RequestResult = requestResult,
                    DefaultErrorMessage = Common.CoreStandard.Properties.Resources.CannotDeleteDialog
                });

                if (result.HasError) return;

                ViewModel.Elements.Remove(sender);
                
            });

            MessagingCenter.Subscribe<ChatViewModel>(this, "LeftChat", (sender) =>
            {
                // Matched by ChatId, and a chat that is not listed is ignored.
                ChatViewModel chatForRemoving = ViewModel.Elements.FirstOrDefault(chat =>
                    chat.ChatId == sender.ChatId);

                if (chatForRemoving != null)
                {
                    ViewModel.Elements.Remove(chatForRemoving);
                }
            });
        }

        protected override void OnIncomingPayload(NotificationPayload notification)
        {
            base.OnIncomingPayload(notification);

            // Only message-income notifications that carry message text are applied.
            if (notification.Action != Actions.MessageIncome ||
                notification.Message == null)
            {
                return;
            }
            
            Dictionary<string, object> payload = notification.Payload;
            string chatId = null;
            
            // The chat id is read from the "CHATID" payload key; a missing or blank value drops
            // the notification.
            if (payload.ContainsKey("CHATID"))
            {
                chatId = Convert.ToString(payload["CHATID"]);
            }

            if (string.IsNullOrWhiteSpace(chatId))
            {
                return;
            }
            
            ChatViewModel chatViewModel = ViewModel.Elements.FirstOrDefault(vm => vm.ChatId == chatId);

            // Chats not already in the list are not added here.
            if (chatViewModel == null)
            {
                return;
            }

            chatViewModel.LastMessageText = notification.Message;
            // The timestamp is the local time of receipt, not a value from the payload.
            chatViewModel.LastMessageTimeStamp = DateTime.Now;
            // This reaches the page's own "MessageReceived" handler, which moves the chat to the
            // top.
            MessagingCenter.Send(chatViewModel, "MessageReceived");
        }

        private void addChat(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new CreateChatPage());
            });
        }

        /// <summary>
        /// Unsubscribing happens only at finalization, not when the page leaves the navigation
        /// stack.
        /// </summary>
        ~ChatsPage()
        {
            MessagingCenter.Unsubscribe<ApplicationBase>(this, "ChatCreated");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageSent");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "MessageReceived");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "LeftChat");
            MessagingCenter.Unsubscribe<ChatViewModel>(this, "DeleteChat");
            MessagingCenter.Unsubscribe<ApplicationBase, bool>(this, "ChatCreated");
        }
    }

    /// <summary>
    /// Closes the generic page base over ChatsViewModel and adds no members of its own.
    /// </summary>
    public class ChatsPageXaml : BelralioContentPageBase<ChatsViewModel>
    {
        public ChatsPageXaml()
        {
        }
    }
}

/*
 * Shows one channel's page and adds toolbar actions to it. A notifications item opens an action
 * sheet that switches the subscription through the view model. When messaging is allowed, a send
 * item finds or creates a two-member chat between the current channel and the viewed one, then
 * pushes a chat page for it. The page's elements refresh when it loads. ChannelPageXaml fixes the
 * generic page base to ChannelViewModel so the partial page can derive from it.
 */
namespace Belralio.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.CoreStandard.Tools;
    using Belralio.Controls;
    using Belralio.Model;
    using Belralio.Repository;
    using Belralio.ViewModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class ChannelPage : ChannelPageXaml
    {
        /// <summary>
        /// Both toolbar items are built once here, so the send button reflects the messaging
        /// settings at construction time and does not appear later if they change.
        /// </summary>
        public ChannelPage(ChannelViewModel channelViewModel)
            : base(channelViewModel)
        {
            this.InitializeComponent();
            this.createNotificationsMenu();
            this.createSendMessageToolbarButton();
        }

        /// <summary>
        /// Tags tracking events for this page with the viewed channel's code.
        /// </summary>
        protected override Dictionary<string, string> GetTrackMetadata()
        {
            return new Dictionary<string, string>
            {
                { "channel", ViewModel.Code }
            };
        }

        protected override async void OnLoaded()
        {
            await ViewModel.RefreshElements();
        }

        private void createNotificationsMenu()
        {
            ToolbarItem notificationsMenu = new ToolbarItem
            {
                Text = Belralio.Resources.BelralioResources.Notifications,
                Icon = "notifications.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 2
            };
            notificationsMenu.Clicked += this.notificationsMenuButtonClicked;

            this.ToolbarItems.Add(notificationsMenu);
        }

        private void createSendMessageToolbarButton()
        {
            // Both the current channel and the viewed channel must allow messaging; if either does
            // not, no send button is added.
            if (!Settings.CurrentChannel.Messaging || !this.ViewModel.Messaging)
            {
                return;
            }

            ToolbarItem sendToolbarItem = new ToolbarItem
            {
                Text = Belralio.Resources.BelralioResources.SendPost,
                Icon = "chat.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            sendToolbarItem.Clicked += this.openChat;

            this.ToolbarItems.Add(sendToolbarItem);
        }

        private async void notificationsMenuButtonClicked(object sender, EventArgs eventArgs)
        {
            // The single option's label depends on the current subscription state, and the same
            // string is compared with the sheet's result below.
            string showNotifications = this.ViewModel.IsNotificationSubscribed 
                ? Belralio.Resources.BelralioResources.DoNotReceiveNotifications 
                : Belralio.Resources.BelralioResources.ReceiveNotifications;

            var actionResult = await this.DisplayActionSheet(
                Belralio.Resources.BelralioResources.MakeChoice,
                Belralio.Resources.BelralioResources.Cancel,
                null,
                showNotifications);

            // Cancel or dismissal returns something other than this label, so the subscription
            // stays as it was.
            if (actionResult == showNotifications)
            {
                await this.ViewModel.ChangeNotificationsSubscriptionState();
            }
        }

        private async void openChat(object sender, EventArgs eventArgs)
        {
            Chat necessaryChat = null;

            var chats = await ChatRepository.GetChats(Settings.CurrentChannelCode);
            // A failed lookup has shown its error already, so nothing opens.
            if (chats == null)
                return;
            // A direct chat has exactly two members, and each member's code matches either the
            // current channel or the viewed channel. For example, members {A, B} match when the
            // current channel is A and the viewed channel is B.
            var singleChat = chats.Chats.FirstOrDefault(chat => chat.Members.Members.Count == 2 && 
                                                        chat.Members.Members.TrueForAll(member =>
                                                            Text.CompareEx(member.Code, Settings.CurrentChannelCode) || 
                                                            Text.CompareEx(member.Code, ViewModel.Code)));
            if (singleChat != null)
            {
                necessaryChat = singleChat;
            }
            else
            {
                // No direct chat exists, so one is created with an empty name and the viewed
                // channel as the only listed member.
                var chatResult = await ChatRepository.CreateChat(Settings.CurrentChannelCode, string.Empty, new List<string>() { ViewModel.Code }, true);
                // A null result and a failed result are handled the same way: no chat page opens.
                if (chatResult?.Success == true)
                {
                    necessaryChat = chatResult.Chat;
                }
            }

            if (necessaryChat != null)
            {
                Page possibleLastPage = this.Navigation.NavigationStack.LastOrDefault();
                // A chat page is pushed only when the top of the stack is not already a
                // SignalRChatPage.
                if (possibleLastPage == null || !(possibleLastPage is SignalRChatPage))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The page is pushed on the main thread because this code runs after
                        // several awaits.
                        await this.Navigation.PushAsync(Tools.ChatPageCache.Instance[new ChatViewModel(necessaryChat)]);
                    });
                }
            }
        }
    }

    public class ChannelPageXaml: BelralioContentPageBase<ChannelViewModel>
    {
        public ChannelPageXaml()
        {
        }

        public ChannelPageXaml(ChannelViewModel viewModel) : base(viewModel)
        {
        }
    }
}

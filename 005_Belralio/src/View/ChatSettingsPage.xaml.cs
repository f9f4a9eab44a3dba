/*
 * Lets the user edit a chat's members and theme. The page copies ViewModel.Members into a local
 * list of channel view models shown in ChannelList, and a CollectionChanged handler keeps that
 * list in step with the members. Tapping a row asks for confirmation, then removes the member from
 * both lists. Members are added through a modal AddMembersPage that works on the same
 * ChatViewModel. The toolbar Done button saves the changes, pops the page and sends a ChatCreated
 * message.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Tools;
using Belralio.Factory;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.View
{
    public partial class ChatSettingsPage
    {
        /// <summary>
        /// True only when the parameterless constructor is used, and in that case done skips
        /// ChangeMembers.
        /// </summary>
        private readonly bool _newChat;
        /// <summary>
        /// This is ChannelList's item source; done checks its count and, for an existing chat,
        /// sends its codes as the member list.
        /// </summary>
        private readonly ObservableCollectionFast<ChannelViewModel> _selectedChannels = new ObservableCollectionFast<ChannelViewModel>();

        public ChatSettingsPage()
        {
            _newChat = true;
            initialize();

            Title = BelralioResources.NewIt + " " + BelralioResources.ChatLowerCase;
        }

        public ChatSettingsPage(ChatViewModel chat) : base(chat)
        {
            _newChat = false;
            initialize();

            Title = BelralioResources.Settings;
        }

        private async void done()
        {
            // A list of fewer than two members stops here with a toast, so neither the repository
            // calls nor the ChatCreated message happen.
            if (_selectedChannels.Count < 2)
            {
                UserDialogs.Instance.Toast(BelralioResources.LessThanTwoMembers);
                return;
            }

            if (!_newChat)
            {
                // Every "@" is stripped from each code, so "@abc" is sent as "abc".
                await ChatRepository.ChangeMembers(Settings.CurrentChannelCode, ViewModel.ChatId, _selectedChannels.Select(member => member.Code.Replace("@", "")).ToList());
            }

            // The theme is only saved for two or more members and a non-empty theme.
            if (_selectedChannels.Count >= 2 && !string.IsNullOrEmpty(ViewModel.Theme))
            {
                await ChatRepository.ChangeTheme(ViewModel.ChatId, ViewModel.Theme);
            }

            // ChatCreated is sent after the pop completes, for existing chats as well as new ones.
            await Navigation.PopAsync();
            MessagingCenter.Send(ApplicationBase.Current, "ChatCreated");
        }

        private async void addMembers(object sender, EventArgs arguments)
        {
            AddMembersPage addMembersPage = new AddMembersPage(ViewModel);
            addMembersPage.AddDoneButton(BelralioResources.Done, null);

            await Navigation.PushModalAsync(addMembersPage.WithinNavigationPage(true));
        }

        private void initialize()
        {
            // This must run first so that ChannelList, ThemeEntry and the toolbar exist before
            // they are used below.
            InitializeComponent();

            ChannelList.ItemsSource = _selectedChannels;
            ChannelList.ItemTapped += async (sender, args) =>
            {
                if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
                {
                    return;
                }

                // The match is on the Code of ChannelList.SelectedItem, and if nothing is selected
                // that code is null; SingleOrDefault throws if two entries share the code.
                if (_selectedChannels.SingleOrDefault(member => member.Code == (ChannelList.SelectedItem as ChannelViewModel)?.Code) is ChannelViewModel deleteItem)
                {
                    _selectedChannels.Remove(deleteItem);
                }

                // Removing from Members also fires the CollectionChanged handler below, which runs
                // its own Remove on _selectedChannels.
                if (ViewModel.Members.SingleOrDefault(member => member.Code == (ChannelList.SelectedItem as ChannelViewModel)?.Code) is ChatMemberViewModel chatMem)
                {
                    ViewModel.Members.Remove(chatMem);
                }
            };

            // Reset replaces the list with one factory view model per current member.
            _selectedChannels.Reset(ViewModel.Members.Select(item => DependencyService.Get<IChannelViewModelFactory>().GetViewModel(item.Code)).ToList());

            IChannelViewModelFactory factory = DependencyService.Get<IChannelViewModelFactory>();
            // Any view model with no Name has its details loaded synchronously, which blocks the
            // constructor; afterwards its Icon and Name are copied onto the list entry.
            foreach (ChannelViewModel member in _selectedChannels)
            {
                ChannelViewModel memberViewModel = factory.GetViewModel(member.Code);
                if (string.IsNullOrEmpty(memberViewModel.Name))
                {
                    AsyncHelpers.RunSync(() => memberViewModel.LoadDetails());
                }

                member.Icon = memberViewModel.Icon;
                member.Name = memberViewModel.Name;
            }

            // Adds made through AddMembersPage reach the page through this handler; actions other
            // than Add and Remove are ignored.
            ViewModel.Members.CollectionChanged += (sender, args) =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (ChatMemberViewModel item in args.NewItems.Cast<ChatMemberViewModel>())
                        {
                            _selectedChannels.Add(DependencyService.Get<IChannelViewModelFactory>().GetViewModel(item.Code));
                        }

                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Each removed member is mapped to a factory view model by its code, and
                        // that sequence is handed to the list's Remove.
                        _selectedChannels.Remove(args.OldItems.Cast<ChatMemberViewModel>().Select(item => DependencyService.Get<IChannelViewModelFactory>().GetViewModel(item.Code)));

                        break;
                }
            };

            ToolbarItem doneButton = new ToolbarItem
            {
                Text = BelralioResources.Done,
                Priority = -1
            };
            doneButton.Clicked += (sender, args) => done();
            ThemeEntry.IsVisible = true;

            ToolbarItems.Add(doneButton);
        }
    }

    /// <summary>
    /// This base gives the page a ViewModel typed as ChatViewModel, and both constructors simply
    /// forward to it.
    /// </summary>
    public class ChatSettingsPageXaml : BelralioContentPageBase<ChatViewModel>
    {
        public ChatSettingsPageXaml()
        {
        }

        public ChatSettingsPageXaml(ChatViewModel viewModel) : base(viewModel)
        {
        }
    }
}

/*
 * Builds a chat from channels picked in a suggestion editor, then creates it through the
 * repository. Each pick becomes a member that can be removed by tapping it. In single mode the
 * first pick creates a dialog at once. The Group button switches to multi-member mode, which shows
 * the member list, the theme field and a Done button. On success the new chat page is placed under
 * this one before popping, and "ChatCreated" is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	public partial class CreateChatPage : CreateChatPageXaml
	{
		#region Fields

		/// <summary>
		/// When true, a pick is only added to the list; when false, it immediately creates a
		/// dialog.
		/// </summary>
		private bool _multipleMembers;

		#endregion

		#region Constructors

		public CreateChatPage()
		{
			Title = BelralioResources.NewChat;
			initialize();
		}

		/// <summary>
		/// An empty member list shows a toast and creates nothing. Member codes are sent with every
		/// '@' removed.
		/// </summary>
		private async void done(bool isDialog)
		{
			if (!ViewModel.Members.Any())
			{
				UserDialogs.Instance.Toast(BelralioResources.LessThanTwoMembers);
				return;
			}

			var newChatResult = await ChatRepository.CreateChat(Settings.CurrentChannelCode, ViewModel.Theme,
				ViewModel.Members.Select(member => member.Code.Replace("@", string.Empty)).ToList(), isDialog);

			// A null or failed result still pops this page, so the user returns without a chat.
			if (newChatResult == null || !newChatResult.Success)
			{
				await Navigation.PopAsync();
				return;
			}
			// Inserting the chat page beneath this one means the pop that follows lands on it.
			Navigation.InsertPageBefore(ChatPageCache.Instance[new ChatViewModel(newChatResult.Chat)], this);

			await Navigation.PopAsync();
			MessagingCenter.Send(ApplicationBase.Current, "ChatCreated");
		}

		private void initialize()
		{
			InitializeComponent();
			ChannelEditor.ViewModel = new ChatChannelsHelpViewModel();
			ChannelEditor.SuggestionSelected += async (sender, arguments) =>
			{
				var channelTag = arguments as ChannelTag;
				if (channelTag != null)
				{
					var channelCode = channelTag.Code.Replace("@", string.Empty);
					// The check uses the '@'-stripped code, so picking "@abc" after "abc" is
					// treated as a duplicate.
					if (ViewModel.Members.Any(member => member.Code.CompareEx(channelCode)))
					{
						UserDialogs.Instance.Toast(BelralioResources.AlreadyAdded);
						return;
					}
					var channelViewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);
					// An empty name means details are not loaded yet, so they are loaded before
					// being copied into the member.
					if (string.IsNullOrEmpty(channelViewModel.Name))
						await channelViewModel.LoadDetails();
					var newMember = new ChatMemberViewModel
					{
						Code = channelViewModel.Code,
						Icon = channelViewModel.Icon,
						IsBot = channelViewModel.IsBot,
						Name = channelViewModel.Name
					};
					newMember.TapCommand = new Command(async () =>
					{
						if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
							return;
						ViewModel.Members.Remove(newMember);
					});
					ViewModel.Members.Add(newMember);

					// done is not awaited here, and the editor text is left unchanged.
					if (!_multipleMembers)
					{
						done(true);
						return;
					}
				}

				ChannelEditor.Editor.Text = string.Empty;
			};

			var doneButton = new ToolbarItem { Text = BelralioResources.Done, Priority = 1 };
			doneButton.Clicked += (sender, args) =>
			{
				done(false);
			};

			var multipleButton = new ToolbarItem { Text = BelralioResources.Group };
			ToolbarItems.Add(multipleButton);
			multipleButton.Clicked += (sender, args) =>
			{
				_multipleMembers = !_multipleMembers;
				MembersStack.IsVisible = _multipleMembers;
				multipleButton.Text = _multipleMembers ? BelralioResources.OneMember ?? string.Empty : BelralioResources.Group;
				ThemeEntry.IsVisible = _multipleMembers;
				Title = _multipleMembers ? BelralioResources.NewGroup : BelralioResources.NewChat;
				// Leaving group mode discards every picked member and removes Done.
				if (!_multipleMembers)
				{
					ToolbarItems.Remove(doneButton);
					ViewModel.Members = new ObservableCollectionFast<ChatMemberViewModel>();
				}
				else ToolbarItems.Add(doneButton);
			};
		}
		#endregion

		public class ChatChannelsHelpViewModel: ChannelHelpViewModel
		{
			private List<Channel> _subscriptions;

			public ChatChannelsHelpViewModel()
			{
				IsSuggestionsAlwaysVisible = true;
				// An empty search fills the suggestions before the user types anything.
				ReReadSuggestions(string.Empty);
			}

			public override bool SearchCondition(string messageText) { return true; }

			public override async System.Threading.Tasks.Task<List<object>> GetSuggestionsInner(string searchString)
			{
				List<Channel> result;
				// Subscriptions are fetched once and cached; an empty list is fetched again on the
				// next call.
				if (_subscriptions == null || !_subscriptions.Any())
				{
					var channelsResult = await ChatRepository.GetFollowing(Settings.CurrentChannelCode);
					result = _subscriptions = channelsResult.Channels;
				}
				else result = _subscriptions;

				// Matches by code prefix or name substring; with no match, it falls back to a
				// server-wide channel search.
				var subset = result.Where(channel => channel.Code.StartsWith(searchString) || channel.Name.Contains(searchString)).ToList();
				if (!subset.Any())
				{
					var allChannels = await ChatRepository.GetChannels(Settings.CurrentChannelCode, 0, searchString);
					result = allChannels?.Channels;
				}
				else result = subset;
				
				if (result == null || !result.Any())
					return null;

				return result.Select(channel => new ChannelTag { Code = channel.Code, Icon = channel.Icon, Name = channel.Name, Following = channel.Following }).Cast<Object>().ToList();
			}
		}
	}
}

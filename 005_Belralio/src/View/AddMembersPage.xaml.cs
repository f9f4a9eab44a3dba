/*
 * Lets the user edit a chat's member list. Existing members in ViewModel.Members get a tap command
 * that asks for confirmation and then removes them. Choosing a channel suggestion in the editor
 * adds it as a new member unless it is already present. The suggestion helper shares the same
 * Members collection, so suggestions always leave out current members. The Done toolbar item
 * closes the modal page.
 */
using Acr.UserDialogs;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Tools;
using Belralio.Factory;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Text = Common.CoreStandard.Tools.Text;

namespace Belralio.View
{
	public partial class AddMembersPage : AddMembersPageXaml
	{
		public AddMembersPage() =>
			initialize();

		public AddMembersPage(ChatViewModel viewModel)
			: base(viewModel) =>
			initialize();

		void initialize()
		{
			Title = BelralioResources.NewChat;

			// InitializeComponent has to run first, because the XAML-defined ChannelEditor does
			// not exist before it.
			InitializeComponent();
			// The helper gets the same collection instance, so later adds and removals change
			// which suggestions it filters out.
			ChannelEditor.ViewModel = new ChatMembersHelpViewModel() { Members = ViewModel.Members };
			ViewModel.Members.ToList().ForEach(member => member.TapCommand = new Command(async () =>
			{
				if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
					return;

				ViewModel.Members.Remove(member);
			}));
			ChannelEditor.SuggestionSelected += async (object sender, object arguments) =>
			{
				if (arguments is ChannelTag channel)
				{
					// A suggested code such as "@news" is compared as "news", matching how member
					// codes are stored.
					string channelCode = channel.Code.Replace("@", string.Empty);

					if (ViewModel.Members.Any(member => Text.CompareEx(member.Code, channelCode)))
					{
						UserDialogs.Instance.Toast(BelralioResources.AlreadyAdded);

						return;
					}

					ChannelViewModel viewModel = DependencyService.Get<IChannelViewModelFactory>().GetViewModel(channelCode);

					// The factory may return a view model whose details are not loaded yet, so an
					// empty Name triggers a load before its fields are copied.
					if (string.IsNullOrEmpty(viewModel.Name))
						await viewModel.LoadDetails();

					ChatMemberViewModel newMember = new ChatMemberViewModel
					{
						Code = viewModel.Code,
						Icon = viewModel.Icon,
						IsBot = viewModel.IsBot,
						Name = viewModel.Name
					};

					newMember.TapCommand = new Command(async () =>
					{
						if (!await DisplayAlert(BelralioResources.DeleteQuestion, null, BelralioResources.Yes, BelralioResources.No))
							return;

						ViewModel.Members.Remove(newMember);
					});

					ViewModel.Members.Add(newMember);
				}

				// The editor is cleared for any selection, and suggestions are re-read for the
				// empty text so the list drops the member just added.
				ChannelEditor.Editor.Text = string.Empty;

				await ChannelEditor.ViewModel.ReReadSuggestions(ChannelEditor.Editor.Text);
			};
			ToolbarItem doneItem = new ToolbarItem
			{
				Text = BelralioResources.Done,
				Priority = -1
			};
			doneItem.Clicked += (object sender, EventArgs args) =>
			{
				Navigation.PopModalAsync(false);
			};
			ToolbarItems.Add(doneItem);
		}

		class ChatMembersHelpViewModel : CreateChatPage.ChatChannelsHelpViewModel
		{
			public ObservableCollectionFast<ChatMemberViewModel> Members { get; set; }
			/// <summary>
			/// Keeps only base suggestions whose code equals no member's code; a null base result
			/// passes through as null.
			/// </summary>
			public override async Task<List<object>> GetSuggestionsInner(string searchString) =>
				(await base.GetSuggestionsInner(searchString))?.Where(channel => Members.All(member => member.Code != (channel as ChannelTag)?.Code)).ToList();
		}
	}

	public class AddMembersPageXaml : BelralioContentPageBase<ChatViewModel>
	{
		public AddMembersPageXaml()
		{
		}

		public AddMembersPageXaml(ChatViewModel viewModel) : base(viewModel)
		{
		}
	}
}

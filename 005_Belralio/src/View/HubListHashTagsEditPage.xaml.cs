/*
 * Lets the user edit the hashtags of a list held in a HubListViewModel, then saves the list. The
 * constructor copies the view model's tags into a local display collection and wires the
 * suggestion editor so that a picked hashtag is added both there and to ViewModel.Tags; removing a
 * hashtag drops it from both. The Done toolbar item merges channels and tags, then creates or
 * updates the list depending on the newList flag. On success it closes the modal page and sends a
 * "ListEdited" message.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Controls;
using Belralio.Model;
using Belralio.Resources;
using Belralio.ViewModel;
using Belralio.ViewModel.ContextHelp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Belralio.View
{
	public partial class HubListHashTagsEditPage : HubListHashTagsEditPageXaml
	{
		/// <summary>
		/// Set by the caller; done() uses it to choose between AddList and UpdateList by
		/// ViewModel.Id.
		/// </summary>
		private readonly bool _newList;

		/// <summary>
		/// Display copy of ViewModel.Tags bound to HashTagList, kept in step with it by the add and
		/// remove handlers and matched by Text.CompareEx on the value.
		/// </summary>
		private readonly ObservableCollectionFast<HashTag> _selectedHashTags = new ObservableCollectionFast<HashTag>();

		public HubListHashTagsEditPage(HubListViewModel viewModel, bool newList) : base(viewModel)
		{
			InitializeComponent();

			_newList = newList;

			if (viewModel.Tags != null)
			{
				_selectedHashTags.AddRangeTop(viewModel.Tags.Select(tag => new HashTag {Value = tag.Hashtag}).ToList());
			}


			HashTagEditor.ViewModel = new HashtagHelpViewModel {CheckPoundSignStart = false};

			HashTagList.ItemsSource = _selectedHashTags;

			HashTagEditor.SuggestionSelected += (sender, selectedItem) => {

				// A non-HashTag item, or one already shown, is dropped so duplicates never reach
				// ViewModel.Tags; the suggestion context is still cleared.
				if (!(selectedItem is HashTag tag) || _selectedHashTags.Any(hashTag => Text.CompareEx(hashTag.Value, tag.Value)))
				{
					HashTagEditor.ViewModel.ClearContext();
					return;
				}
				
				// Tags can be null when the page opened with no tags, so the first added hashtag
				// creates the collection.
				ViewModel.Tags = ViewModel.Tags ?? new System.Collections.ObjectModel.ObservableCollection<ListTag>();
				
				_selectedHashTags.Add(tag);
				
				ViewModel.Tags.Add(new ListTag {Hashtag = tag.Value});

				HashTagEditor.Editor.Text = String.Empty;
				HashTagEditor.ViewModel.ClearContext();
			};


			HashTagEditor.Placeholder = BelralioResources.SearchHashtag;
			
			var toolbarItem = new ToolbarItem {Text = BelralioResources.Done};
			toolbarItem.Clicked += (sender, args) => { done(); };
			ToolbarItems.Add(toolbarItem);
		}

		private async void done()
		{
			// Channels come first, then tags, and a null collection counts as empty, so a save
			// needs at least one channel or tag.
			var tags = (ViewModel.Channels ?? new System.Collections.ObjectModel.ObservableCollection<ListTag>()).Concat(
				ViewModel.Tags ?? new System.Collections.ObjectModel.ObservableCollection<ListTag>()).ToList();

			if (!tags.Any())
			{
				UserDialogs.Instance.Toast(BelralioResources.NeedToSetMembersOrTags);
				return;
			}

			if (_newList)
			{
				RequestResult requestResult = await Repository.ListRepository.AddList(ViewModel.Name, ViewModel.Info, Settings.CurrentChannelCode, tags.ToList());

				if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
				{
					RequestResult = requestResult,
					DefaultErrorMessage = BelralioResources.CouldNotCreateList
				}).HasError)
				{
					return;
				}
			}
			else
			{
				RequestResult requestResult = await Repository.ListRepository.UpdateList(ViewModel.Id, ViewModel.Name, ViewModel.Info, tags.ToList());
				
				if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
				{
					RequestResult = requestResult,
					DefaultErrorMessage = BelralioResources.Error
				}).HasError)
				{
					return;
				}
			}

			await Navigation.PopModalAsync();
			
			// Sent only after a successful save and after the page has been popped.
			MessagingCenter.Send(ApplicationBase.Current, "ListEdited");
		}
		
		private void removeHashTag(object sender, EventArgs arguments)
		{
			// The tag comes from the tapped image's binding context; any other sender yields a
			// null value.
			string hashTag = ((sender as Image)?.BindingContext as HashTag)?.Value;
			
			var tags = _selectedHashTags.ToList();
			tags.RemoveAll(tag => Text.CompareEx(tag.Value, hashTag));
			
			_selectedHashTags.Reset(tags);
			
			var listTags = ViewModel.Tags.ToList();
			
			listTags.RemoveAll(tag => Text.CompareEx(tag.Hashtag, hashTag));
			
			ViewModel.Tags = new System.Collections.ObjectModel.ObservableCollection<ListTag>(listTags);
		}
	}

	public class HubListHashTagsEditPageXaml : BelralioContentPageBase<HubListViewModel>
	{
		public HubListHashTagsEditPageXaml(HubListViewModel viewModel) : base(viewModel)
		{
		}

	}
}

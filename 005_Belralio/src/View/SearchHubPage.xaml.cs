/*
 * Page for searching hubs, wired to a HashtagHelpViewModel that backs the search bar. Running a
 * search turns off context help, copies the typed text into the page's ViewModel, and awaits
 * LoadPrevious and then TryFoundChannel. While suggestions are shown the hub list is hidden, and
 * picking a suggestion runs a search with that suggestion's value. The optional toolbar button
 * creates a list from the current search string.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Belralio.Model;
using Common.CoreStandard.Tools.RequestHandling;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.ViewModel.ContextHelp;

namespace Belralio.View
{
	public partial class SearchHubPage : SearchHubPageXaml
    {
        public SearchHubPage()
		{
			InitializeComponent();

            HashtagHelpViewModel searchViewModel = new HashtagHelpViewModel();
            searchViewModel.SearchCommand = new Command(async () =>
			{
                HubSearchBar.ContextHelpEnabled = false;
                
				// The page's ViewModel gets the text only at this point, so it keeps its previous
				// SearchString until a search runs.
				ViewModel.SearchString = searchViewModel.SearchString;
				// These calls are awaited in order, so TryFoundChannel starts only after
				// LoadPrevious has finished.
				await ViewModel.LoadPrevious();
                
				await ViewModel.TryFoundChannel();
           });

            searchViewModel.SuggestionsVisibleChanged += (object sender, EventArgs args) =>
                HubList.IsVisible = !searchViewModel.IsSuggestionsVisible;

            HubSearchBar.SuggestionSelected += (object sender, object selectedItem) =>
                                HubSearchBar.Search(searchViewModel.GetValue(selectedItem));

			HubSearchBar.Placeholder = BelralioResources.SearchHubs;
            HubSearchBar.ViewModel = searchViewModel;

            // The add-list toolbar button exists only when the app id is "BELRALIO"; other app ids
            // get no button and never reach addHubList.
            if (ApplicationBase.Current.AppId == "BELRALIO")
			{
				var list = new ToolbarItem
				{
					Text = BelralioResources.AddHubList,
					Icon = (FileImageSource)"plus.png",
					Order = ToolbarItemOrder.Primary,
					Priority = 1
				};
				list.Clicked += addHubList;
				ToolbarItems.Add(list);
			}
		}

		#region Event Handlers
		
		async void addHubList(object sender, EventArgs e)
		{
			// The search string goes in twice, as the first argument and as the only tag's
			// Hashtag; searching "food" gives AddList("food", "", channel, [food]).
			var requestResult = await ListRepository.AddList(ViewModel.SearchString, string.Empty, Settings.CurrentChannelCode, new List<ListTag>
			{
                new ListTag
                {
					Hashtag = ViewModel.SearchString
				}
			});

			var parameters = new RequestHandlingParameters
			{
				RequestResult = requestResult,
				DefaultErrorMessage = BelralioResources.CouldNotCreateList,
				DefaultSuccessMessage = BelralioResources.HubListCreated
			};
			var result = RequestHandler.HandleRequestResult(parameters);
			// "ListEdited" is sent only when HandleRequestResult reports no error.
			if (!result.HasError)
                MessagingCenter.Send(ApplicationBase.Current, "ListEdited");
		}

		#endregion

		protected override Dictionary<string, string> GetTrackMetadata()
		{
			return new Dictionary<string, string>
			{
				{ "searchcontent", ViewModel.SearchString }
			};
		}

        public void Search(string searchString)
        {
            // Null or empty input returns before the search bar is touched.
            if (string.IsNullOrEmpty(searchString))
                return;

            HubSearchBar.Search(searchString);
        }
    }
}

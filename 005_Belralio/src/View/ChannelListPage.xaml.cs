/*
 * Shows a list of channels in one of four modes: followers, following, a fixed channel type, or a
 * channel search. Both constructors hand off to Init, which sets the title and visibility and
 * wires a search bar for the last two modes. Search-bar text changes are throttled, so only the
 * last keystroke within one second switches between the channel-type list and the results and runs
 * the search. OnLoaded loads channel types in search mode and refreshes elements otherwise. When
 * the view model's IsBusy turns false, the type list's pull-to-refresh ends.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Belralio.Controls;
using Belralio.Model;
using Belralio.ViewModel;
using Xamarin.Essentials;
using Belralio.Resources;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Tools;
using Common.CoreStandard.ViewModel;
using Belralio.ViewModel.ContextHelp;

namespace Belralio.View
{
	public partial class ChannelListPage : ChannelListPageXaml
	{
		public StackLayout Main => MainStack;
		
		/// <summary>
		/// Replaced on every text change; the old source is cancelled so its pending delay never
		/// reaches the continuation.
		/// </summary>
		CancellationTokenSource _throttleCts = new CancellationTokenSource();
		public ChannelListPage(ChannelViewType loadTarget, string currentChannelCode)
		{
			InitializeComponent();
			Init(loadTarget, null, currentChannelCode);
		}
		
		public ChannelListPage(ChannelTypeViewModel channelType, string currentChannelCode)
		{
			InitializeComponent();
			Init(ChannelViewType.ChannelType, channelType, currentChannelCode);
		}

		public void Init(ChannelViewType loadTarget, ChannelTypeViewModel fixedChannelTypeVm, string currentChannelCode)
		{
			Icon = Device.RuntimePlatform == Device.iOS ? "channel.png" : null;
			ViewModel.Target = loadTarget;
			ViewModel.CurrentChannelCode = currentChannelCode;
			if (fixedChannelTypeVm != null)
			{
				Title = fixedChannelTypeVm.Name;
				ViewModel.FixedChannelTypeId = fixedChannelTypeVm.Id;
			}
			// ChannelType mode sets no Title here, so the fixed type's name set above stays as the
			// title.
			switch (loadTarget)
			{
				case ChannelViewType.Followers:
					Title = BelralioResources.Followers;
					ChannelTypesList.IsVisible = false;
					break;
				case ChannelViewType.Following:
					Title = BelralioResources.Following;
					ChannelTypesList.IsVisible = false;
					break;
				case ChannelViewType.ChannelType:
					ChannelTypesList.IsVisible = false;
					initSearchBar(false);
					break;
				case ChannelViewType.SearchChannels:
					Title = BelralioResources.Channels;
					initSearchBar(true);
					break;
			}

			ViewModel.PropertyChanged += onViewModelPropertyChanged;

		}

		void initSearchBar(bool typesFilterVisible)
		{
			ChannelTypesList.IsVisible = typesFilterVisible;
			ChannelList.IsVisible = !ChannelTypesList.IsVisible;
			ChannelSearchBar.TextChanged += (sender, args) =>
			{
				// Example: typing "a" then "b" quickly means "b" cancels the delay started by "a",
				// so only the text "ab" is acted on one second after the last key.
				Interlocked.Exchange(ref _throttleCts, new CancellationTokenSource()).Cancel();
				Task.Delay(TimeSpan.FromSeconds(1), _throttleCts.Token)
					.ContinueWith(c =>
					{
						// Runs only if the delay finished uncancelled, and on the captured UI
						// context. Blank text shows the type list; other text shows results and
						// searches.
						ChannelTypesList.IsVisible = string.IsNullOrWhiteSpace(args.NewTextValue);
						ChannelList.IsVisible = !ChannelTypesList.IsVisible;
						if (ChannelList.IsVisible)
						{
							ChannelSearchBar.ViewModel.SearchCommand.Execute(null);
						}
					}, CancellationToken.None,
						TaskContinuationOptions.OnlyOnRanToCompletion,
						TaskScheduler.FromCurrentSynchronizationContext());
			};
			ViewModel.SearchEnabled = true;
			ChannelSearchBar.ContextHelpEnabled = false;
			var searchViewModel = new EmptyHelpViewModel();
			searchViewModel.SearchCommand = new Command(async () =>
			{
				await searchChannels(searchViewModel);
			});
			ChannelSearchBar.ViewModel = searchViewModel;
			ChannelSearchBar.SuggestionSelected += (sender, selectedItem) =>
			{
				if (selectedItem is ChannelTag tag)
				{
					// Channel code is sent with every "@" removed.
					MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", tag.Code.Replace("@", string.Empty));
				}
			};
		}


		async Task searchChannels(EmptyHelpViewModel searchViewModel)
		{
			// A new collection is set first so a new search does not append to earlier results.
			ViewModel.Elements = new ObservableCollectionFast<ChannelViewModel>();
			ViewModel.SearchString = searchViewModel.SearchString;
			await ViewModel.LoadPrevious().ContinueWith(task =>
			{
				// Runs after loading; the results list stays hidden when the search found nothing.
				ChannelList.IsVisible = ViewModel.Elements.Count != 0;
				searchViewModel.ClearContext();
			});
		}
		
		protected void channelTypeSelected(object sender, SelectedItemChangedEventArgs args)
		{
			// Clearing the selection lets a second tap on the same type select it again and raise
			// the event again.
			ChannelTypesList.SelectedItem = null;
			if(args.SelectedItem is ChannelTypeViewModel channelType)
				channelType.OpenChannelsPage.Execute(null);
		}

		protected override async void OnLoaded()
		{
			base.OnLoaded();
			if (ViewModel.Target == ChannelViewType.SearchChannels)
			{
				await ViewModel.LoadChannelTypes();
			}
			else
			{
				await  ViewModel.RefreshElements();
			}
		}

		void onViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{

			if (args.PropertyName == "IsBusy")
				if (!ViewModel.IsBusy)
					ChannelTypesList.EndRefresh();
		}

	}

	public class ChannelListPageXaml : BelralioContentPageBase<ChannelListViewModel>
	{
		public ChannelListPageXaml()
		{
		}
	}
}

/*
 * Hosts the hub feed screen: a toolbar item and a button both push a SearchPage on the main
 * thread. A "SubscriptionsChanged" message from a ChannelViewModel sets a flag, and OnAppearing
 * then rereads the view model's feed. On Android the message handler calls OnAppearing itself.
 * After the page loads, elements are refreshed following a half-second delay, and the finalizer
 * removes the message subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Common.CoreStandard.Controls;
using Common.CoreStandard.ViewModel;
using Belralio.ViewModel;
using Xamarin.Forms;
using MainBaseContentPage = Common.CoreStandard.ViewModel.MainBaseContentPage;

namespace Belralio.View
{
	/// <summary>
	/// Closes the generic base over HubFeedViewModel so that HubFeedPage can derive from a
	/// non-generic type.
	/// </summary>
	public class HubFeedPageXaml : BelralioContentPageBase<HubFeedViewModel> {}

	public partial class HubFeedPage : HubFeedPageXaml
	{
		private bool _pendingToReRead;
		/// <summary>
		/// A new list is built on every read of this property.
		/// </summary>
		protected override List<MainBaseContentPage.TipInfo> Tips => new List<MainBaseContentPage.TipInfo>
		{
			new MainBaseContentPage.TipInfo { Title = Belralio.Resources.BelralioResources.FeedCaps, Description = Belralio.Resources.BelralioResources.DescriptionFeed},
			new MainBaseContentPage.TipInfo { Title = Belralio.Resources.BelralioResources.SearchChannelsCaps, Description = Belralio.Resources.BelralioResources.DescriptionSearchChannel},
			new MainBaseContentPage.TipInfo { Title = Belralio.Resources.BelralioResources.SearchHubsCaps, Description = Belralio.Resources.BelralioResources.DescriptionSearchHub},
		};
		
		public HubFeedPage()
		{
			InitializeComponent();
			ToolbarItems.Add(new ToolbarItem("Search", "search.png", pushSearchPageAsync,ToolbarItemOrder.Primary,2) { Text = Belralio.Resources.BelralioResources.Search});
			OpenChannelSearchButton.Clicked += (sender, args) => pushSearchPageAsync();
			MessagingCenter.Subscribe<ChannelViewModel>(this, "SubscriptionsChanged", channelViewModel =>
			{
				// Set before the Android call below, so that OnAppearing sees it and rereads the
				// feed.
				_pendingToReRead = true;
				if (Device.RuntimePlatform == Device.Android) OnAppearing();
			}, null);
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			if (_pendingToReRead)
			{
				await ViewModel.ReReadFeed();
				// Cleared only after ReReadFeed completes, so an exception leaves the flag set and
				// the next appearance tries again.
				_pendingToReRead = false;
			}
		}

		protected StackLayout Main => MainStack;

		protected override async void OnLoaded()
		{
			base.OnLoaded();
			await Task.Delay(TimeSpan.FromSeconds(0.5));
			await ViewModel.RefreshElements();
		}

		private void pushSearchPageAsync()
		{
			Device.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new SearchPage()));
		}

		~HubFeedPage()
		{
			MessagingCenter.Unsubscribe<ChannelViewModel>(this, "SubscriptionsChanged");
		}

	}
	
	
}

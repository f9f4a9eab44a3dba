/*
 * Shows the feed of a hub list view model as a page. Each constructor inflates the XAML, adds up
 * to two secondary toolbar items, and subscribes to the "ListEdited" message so the feed is read
 * again. Loading the page refreshes its elements. The notifications item offers a single choice
 * that toggles the subscription. The More item offers editing the list in a modal page, opening a
 * configuration widget in the browser, or both. The message subscription is removed in the
 * finalizer.
 */
using System.Collections.Generic;
using Common.CoreStandard.ViewModel;
using Belralio.Controls;
using Belralio.Resources;
using Belralio.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Belralio.View
{
	public partial class HubListFeedPage : HubListFeedPageXaml
	{
		protected override List<MainBaseContentPage.TipInfo> Tips => new List<MainBaseContentPage.TipInfo>
		{
			new MainBaseContentPage.TipInfo { Title = BelralioResources.NotificationsCaps, Description = BelralioResources.DescriptionNotification },
		};

		public HubListFeedPage()
		{
			initialize();
		}

		public HubListFeedPage(HubListViewModel listViewModel)
			: base(listViewModel)
		{
			initialize();
		}

		~HubListFeedPage()
		{
			MessagingCenter.Unsubscribe<Common.CoreStandard.ApplicationBase>(this, "ListEdited");
		}

		protected override Dictionary<string, string> GetTrackMetadata()
		{
			// The list id is sent as a string under the "listid" key.
			return new Dictionary<string, string>{ { "listid", System.Convert.ToString(ViewModel.Id) } };
		}

		protected override async void OnLoaded()
		{
			base.OnLoaded();
			// The override is async void, so whatever calls OnLoaded does not wait for the refresh
			// to finish.
			await ViewModel.RefreshElements();
		}

		private void initialize()
		{
			InitializeComponent();
			addNotificationsButton();
			addMoreButton();
			MessagingCenter.Subscribe<Common.CoreStandard.ApplicationBase>(this, "ListEdited", async sender => { await ViewModel.ReReadFeed(); });
		}

		private void addNotificationsButton()
		{
			var notificationsButton = new ToolbarItem
			{
				Text = "Notifications",
				Icon = "notifications.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 1
			};
			notificationsButton.Clicked += async (sender, args) =>
			{
				// The text depends on the current state: when subscribed, it joins DoNot,
				// ReceiveLowerCase and NotificationsLowerCase with spaces. The text is matched by
				// string equality below, so Cancel or dismissing the sheet leaves the subscription
				// unchanged.
				var showNotificationsAction = ViewModel.IsNotificationSubscribed ? $"{BelralioResources.DoNot} {BelralioResources.ReceiveLowerCase} {BelralioResources.NotificationsLowerCase}" : $"{BelralioResources.Receive} {BelralioResources.NotificationsLowerCase}";

				var selectedValue = await DisplayActionSheet(BelralioResources.MakeChoice, BelralioResources.Cancel, null, showNotificationsAction) ;

				if (selectedValue == showNotificationsAction)
				{
					await ViewModel.ChangeNotificationsSubscriptionState();
				}
			};
			ToolbarItems.Add(notificationsButton);
		}

		private void addMoreButton()
		{
			// Any source other than "C" counts as a default list and gets the edit option.
			bool isDefaultList = ViewModel.Source != "C";
			bool hasConfigurationWidget = !string.IsNullOrEmpty(ViewModel.ConfigurationWidgetId);

			// When neither option applies there is nothing to show, so the More item is not added
			// at all.
			if (!isDefaultList && !hasConfigurationWidget)
			{
				return;
			}

			var moreButton = new ToolbarItem
			{
				BindingContext = ViewModel,
				Text = "More",
				Icon = "more.png",
				Order = ToolbarItemOrder.Secondary,
				Priority = 2
			};
			moreButton.Clicked += async (sender, args) =>
			{
				var configCustomListRulesAction = BelralioResources.HubListConfig;
				var editListAction = BelralioResources.CorrectList;

				var optionsList = new List<string>();

				if (hasConfigurationWidget)
				{
					optionsList.Add(configCustomListRulesAction);
				}

				if (isDefaultList)
				{
					optionsList.Add(editListAction);
				}

				// When both flags are true, the configuration option is listed before the edit
				// option.
				var selectedValue = await DisplayActionSheet(BelralioResources.MakeChoice, BelralioResources.Cancel, null, optionsList.ToArray());

				if (selectedValue == editListAction)
				{
					var editListPage = new EditListPage(ViewModel);
					// On iOS the edit page gets an explicit cancel button before it is wrapped in
					// a navigation page and pushed modally.
					if (Device.RuntimePlatform == Device.iOS)
					{
						editListPage.AddCancelButton();
					}
					await Navigation.PushModalAsync(editListPage.WithinNavigationPage(true));
				}
				else if (selectedValue == configCustomListRulesAction)
				{
					await Browser.OpenAsync(Common.CoreStandard.Helpers.Extensions.GetWidgetUrl(ViewModel.ConfigurationWidgetId));
				}
			};
			ToolbarItems.Add(moreButton);
		}
	}

	/// <summary>
	/// Fixes the generic base page to HubListViewModel; both constructors only forward to the base.
	/// </summary>
	public class HubListFeedPageXaml : BelralioContentPageBase<HubListViewModel>
	{
		public HubListFeedPageXaml()
		{}

		public HubListFeedPageXaml(HubListViewModel listViewModel)
			: base(listViewModel)
		{
		}
	}
}

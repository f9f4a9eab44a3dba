/*
 * Runs the app's master-detail shell, where a menu sits in Master and a navigation stack sits in
 * Detail, and drives it mostly through MessagingCenter messages. InitNavigationPage registers
 * handlers that turn messages into page pushes, dialogs or repository calls, then builds the
 * master and the detail pages. UnsubscribeMessages removes those same registrations. Push
 * notifications enter through OnIncomingPayload and are re-sent as messages, so they follow the
 * same handlers as in-app actions. Subclasses supply the detail content through SetDetailPage,
 * which runs again whenever the current channel really changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Factory;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Common.CoreStandard.View;
using Belralio.Factory;
using Belralio.Helpers;
using Belralio.Model;
using Belralio.Repository;
using Belralio.Resources;
using Belralio.Tools;
using Belralio.ViewModel;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Page = Xamarin.Forms.Page;

namespace Belralio.View
{
	public abstract class NavigationPageBase : Common.CoreStandard.ViewModel.BaseMasterDetailPage
	{
		/// <summary>
		/// Builds Detail for the current channel. It runs at the end of InitNavigationPage and
		/// again after each accepted channel switch.
		/// </summary>
		public abstract void SetDetailPage();

		/// <summary>
		/// Must run before the shell is used. Master and Detail are built only after every handler
		/// is registered, so a message sent before this call has no handler.
		/// </summary>
		public virtual void InitNavigationPage()
		{
			// Closes the menu first. Picking the channel whose Code already matches
			// Settings.CurrentChannel stops there, so nothing is rebuilt. A new channel is stored,
			// NavigationPageChanged is broadcast, and then Detail is replaced.
			MessagingCenter.Subscribe<ApplicationBase, UserChannelViewModel>(this, nameof(Tools.Messages.CurrentChannelChanged),
				(page, selectedChannel) =>
				{
					IsPresented = false;
					if (Settings.CurrentChannel != null &&
					    Settings.CurrentChannel.Code == selectedChannel.Code)
						return;

					Settings.CurrentChannel = selectedChannel.UserChannel;
					MessagingCenter.Send(ApplicationBase.Current, "NavigationPageChanged");
					SetDetailPage();
				});

			MessagingCenter.Subscribe<SettingsPage>(this, nameof(SettingsViewModel.LanguageChanged), page =>
			{
				IsPresented = false;
				// The push is posted to the main thread, so a new SettingsPage opens on top of the
				// detail stack after the language switch.
				Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new SettingsPage()); });
			});

			MessagingCenter.Subscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenHelpAction),
				sender =>
				{
					IsPresented = false;
					Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new HelpPage()); });
				});

			MessagingCenter.Subscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenSettingsAction),
				sender =>
				{
					IsPresented = false;
					Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(new SettingsPage()); });
				});

			MessagingCenter.Subscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenFeedbackAction),
				sender =>
				{
					IsPresented = false;
					// Unlike the help and settings handlers, this push is not posted through
					// BeginInvokeOnMainThread. It runs on whatever thread sent the message.
					Detail.Navigation.PushAsync(new FeedbackPage());
				});

			// The subscriber is this page, and getPicture handles the request to change the
			// channel icon.
			MessagingCenter.Subscribe<ProfileViewModel>(this, nameof(ProfileViewModel.ChangeChannelIconAction),
				getPicture);

			MessagingCenter.Subscribe<ApplicationBase>(this, nameof(Tools.Messages.WebServiceExceptionOccured),
				async sender =>
				{
					IsPresented = false;
					// Pushed modally, so the error page covers the detail stack instead of joining
					// it.
					await Detail.Navigation.PushModalAsync(new ExceptionPage());
				});

			#region Custom URL handling
			// From here on, the subscriber is ApplicationBase.Current rather than this page.
			// UnsubscribeMessages uses the same subscriber for these messages, so the pairs still
			// match. Null or empty HTML is ignored.
			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenBrowserHtml",
				(sender, html) =>
				{
					if (string.IsNullOrEmpty(html))
						return;

					navigateTo(new WebBrowserPage() { Html = html });
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenBrowserUri",
				(sender, uri) =>
				{
					if (string.IsNullOrEmpty(uri))
						return;

					navigateTo(new WebBrowserPage(uri));
				});

			MessagingCenter.Subscribe<ApplicationBase, ChannelTypeViewModel>(ApplicationBase.Current, "OpenTypedChannels",
				(sender, channelType) =>
				{
					// The list is built relative to Settings.CurrentChannel.Code, so a current
					// channel is needed here.
					navigateTo(new ChannelListPage(channelType, Settings.CurrentChannel.Code));
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenWidget",
				(model, widgetcode) =>
				{
					// The widget code becomes a widget URL, which is wrapped in framing HTML and
					// shown as inline HTML rather than as a URI.
					navigateTo(new WebBrowserPage() { Html = Common.CoreStandard.Helpers.Extensions.WrapLinkByFrame(Common.CoreStandard.Helpers.Extensions.GetWidgetUrl(widgetcode, null)) });
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenHubAction",
				async (sender, hubId) =>
				{
					IHubViewModelFactory _hubFactory = DependencyService.Get<IHubViewModelFactory>();
					HubViewModel hubVm = _hubFactory.GetViewModel(hubId);
					// An empty HubType marks a view model whose details are not loaded yet. A wait
					// dialog stays up while they load, and the page is opened only afterwards.
					if (string.IsNullOrEmpty(hubVm.HubType))
					{
						var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
						await hubVm.LoadHubDetails();
						loading.Hide();
					}
					navigateTo(new HubPage(hubVm));
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenChannelAction",
				async (sender, channelCode) =>
				{
					await OpenChannel(channelCode);
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "HashtagSearchAction",
				async (sender, hashtag) =>
				{
					await OpenHashtag(hashtag);
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenFollowingAction",
				(sender, channelCode) =>
				{
					navigateTo(new ChannelListPage(ChannelViewType.Following, channelCode));
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenFollowersAction",
				(sender, channelCode) =>
				{
					navigateTo(new ChannelListPage(ChannelViewType.Followers, channelCode));
				});

			MessagingCenter.Subscribe<ApplicationBase, string>(ApplicationBase.Current, "QuoteHubAction",
				(sender, sourceHubId) =>
				{
					navigateTo(new AddHubPage(sourceHubId));
				});

			MessagingCenter.Subscribe<ApplicationBase, Uri>(ApplicationBase.Current, "IncomingUrl",
				async (sender, uri) =>
				{
					// The URI host picks the action, and named query parameters supply its
					// argument. Each TryGetValue chain stops at the first key found. For example,
					// a URI with host channel and query code=abc only sends OpenChannelAction with
					// abc.
					var query = HttpUtility.ParseQueryString(uri.Query);
					if (Text.CompareEx(uri.Host, "channel"))
					{
						string channelCode;
						if (query.TryGetValue("CHANNEL", out channelCode) ||
						    query.TryGetValue("channel", out channelCode) ||
						    query.TryGetValue("code", out channelCode))
						{
							MessagingCenter.Send(ApplicationBase.Current, "OpenChannelAction", channelCode);
						}
					}
					else if (Text.CompareEx(uri.Host, "hashtag"))
					{
						string hashtagCode;
						if (query.TryGetValue("HASHTAG", out hashtagCode) ||
						    query.TryGetValue("code", out hashtagCode))
						{
							// The hashtag search is sent from the main thread.
							Device.BeginInvokeOnMainThread(() =>
							{
								MessagingCenter.Send(ApplicationBase.Current, "HashtagSearchAction", hashtagCode);
							});
						}
					}
					else if (Text.CompareEx(uri.Host, "subscribechannelnf"))
					{
						string channelCode;
						// Without a code parameter, the link is ignored and no
						// SubscriptionsChanged is sent.
						if (!query.TryGetValue("code", out channelCode))
							return;

						IChannelViewModelFactory _channelFactory = DependencyService.Get<IChannelViewModelFactory>();
						ChannelViewModel channelVm = _channelFactory.GetViewModel(channelCode);
						// An empty Name is treated as not loaded. After loading, a still-empty
						// Name makes the confirm dialog fall back to the raw code.
						if (string.IsNullOrEmpty(channelVm.Name))
						{
							var loading = UserDialogs.Instance.Loading(BelralioResources.Wait);
							await channelVm.LoadDetails();
							loading.Hide();
						}

						// An existing notification subscription only shows an alert, but
						// SubscriptionsChanged is still sent below. A cancelled confirm returns
						// before that send.
						if (channelVm.IsNotificationSubscribed)
							UserDialogs.Instance.Alert(string.Format(BelralioResources.AlreadySubscribed, channelCode));
						else
						{
							var confirmed = await UserDialogs.Instance.ConfirmAsync(
								string.IsNullOrEmpty(channelVm.Name) ? channelCode : channelVm.Name,
								null, null, BelralioResources.Cancel);
							if (!confirmed)
								return;

							// Notifications are turned on only after the plain channel
							// subscription exists. Either step is skipped when it is already in
							// place.
							if (!channelVm.IsSubscripted)
							{
								channelVm.ChangeSubscriptionState.Execute(null);
							}
							if (!channelVm.IsNotificationSubscribed)
							{
								await channelVm.ChangeNotificationsSubscriptionState();
								UserDialogs.Instance.Toast(new ToastConfig(BelralioResources.SuccessfullySubscribed));
							}
						}
						MessagingCenter.Send(ApplicationBase.Current, "SubscriptionsChanged", channelCode);
					}
				});
			#endregion

			MessagingCenter.Subscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, "ChooseShareAction",
				(@base, model) =>
				{
					// Sharing is handled as quoting, which ends in AddHubPage for the hub's id.
					MessagingCenter.Send(ApplicationBase.Current, "QuoteHubAction", model.HubId);
				});

			MessagingCenter.Subscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, "UnshareAction",
				async (@base, unsharedHub) =>
				{
					string deleteActionText = BelralioResources.Delete;
					var signnedHubActions = new[] { deleteActionText };
					var messageText = BelralioResources.ChooseAction;

					// The sheet offers only Delete, so Cancel or dismissing it returns without
					// changes.
					var action = await DisplayActionSheet(messageText, BelralioResources.Cancel, null, signnedHubActions);
					if (action != deleteActionText)
						return;

					IHubViewModelFactory hubFactory = DependencyService.Get<IHubViewModelFactory>();
					// sourceHub is captured before unsharedHub may be reassigned below, so it
					// always describes the hub the user acted on.
					Hub sourceHub = unsharedHub.SourceHub;
					HubViewModel hubToDelete;

					// The hub belongs to the current channel, so it is the user's own rehub. It is
					// removed from favorites when needed, with the counter decremented, and then
					// deleted. unsharedHub is then switched to the source hub, so the final loop
					// clears IsRehubed on the source and on hubs pointing at it.
					if (Text.CompareEx(unsharedHub.ChannelCode, Settings.CurrentChannelCode))
					{
						hubToDelete = unsharedHub;
						unsharedHub = DependencyService.Get<IHubViewModelFactory>().GetViewModel(unsharedHub.SourceHubId);
						if (hubToDelete.IsFavorite)
						{
							ChannelCountersService.DecrementUserProfileFavoriteQt();
							await HubsRepository.RemoveFromFavorites(Settings.CurrentChannelCode, hubToDelete.HubId);
						}
						await HubsRepository.DeleteHub(Settings.CurrentChannelCode, hubToDelete.HubId);
						MessagingCenter.Send(ApplicationBase.Current, "HubDeleted", hubToDelete);
					}
					else
					{
						// The hub is someone else's. The share is undone on the server, and then
						// every view model the factory enumerates is checked.
						await HubsRepository.UnshareHub(unsharedHub.HubId);
						unsharedHub.IsRehubed = false;

						foreach (HubViewModel viewModel in hubFactory)
						{
							hubToDelete = viewModel;
							if (Text.CompareEx(hubToDelete.ChannelCode, Settings.CurrentChannelCode))
							{
								// Deletes current-channel copies that point at this hub. When the
								// hub is itself a rehub, it deletes copies that point at the same
								// original instead.
								if ((sourceHub == null && String.Equals(hubToDelete.SourceHubId, unsharedHub.HubId)) ||
									(sourceHub != null && String.Equals(hubToDelete.SourceHubId, unsharedHub.SourceHubId)))
								{
									await HubsRepository.DeleteHub(Settings.CurrentChannelCode, hubToDelete.HubId);
									MessagingCenter.Send(ApplicationBase.Current, "HubDeleted", hubToDelete);
								}
							}

							// For a rehub, the original and its sibling rehubs are also unshared
							// locally and on the server.
							if (sourceHub != null)
							{
								if (String.Equals(hubToDelete.HubId, unsharedHub.SourceHubId) ||
									String.Equals(hubToDelete.SourceHubId, unsharedHub.SourceHubId))
								{
									await HubsRepository.UnshareHub(hubToDelete.HubId);
									hubToDelete.IsRehubed = false;
								}
							}
						}
					}

					// Final pass over the factory's view models, run in both branches. Any hub
					// that is the target or points at it is unshared and has IsRehubed cleared.
					foreach (HubViewModel viewModel in hubFactory)
					{
						hubToDelete = viewModel;
						if ((String.Equals(hubToDelete.HubId, unsharedHub.HubId) ||
							String.Equals(hubToDelete.SourceHubId, unsharedHub.HubId)))
						{
							await HubsRepository.UnshareHub(hubToDelete.HubId);
							hubToDelete.IsRehubed = false;
						}
					}
				});

				MessagingCenter.Subscribe<ChatViewModel>(ApplicationBase.Current, "OpenChatAction",
				(sender) =>
				{
					// Skips the push when a SignalRChatPage is already on top, whichever chat it
					// shows.
					if(Detail?.Navigation?.NavigationStack?.LastOrDefault() is SignalRChatPage)
						return;
					// The page comes from ChatPageCache, indexed by the sending ChatViewModel.
					navigateTo(ChatPageCache.Instance[sender]);
				});

			SetMasterPage();
			SetDetailPage();
		}

		public virtual void SetMasterPage()
		{
			// A null Menu resource falls back to a single space for the title. The hamburger icon
			// is set only on iOS.
			Master = new MenuPage
			{
				Title = BelralioResources.Menu ?? " ",
				Icon = Device.RuntimePlatform == Device.iOS ? "humburger.png" : string.Empty,
				Padding = DefaultValues.DefaultThickness
			};
		}

		/// <summary>
		/// Each call repeats the generic types, message name and subscriber used in
		/// InitNavigationPage, because MessagingCenter matches on all of them. When adding a
		/// subscription, add its mirror here.
		/// </summary>
		public virtual void UnsubscribeMessages()
		{
			MessagingCenter.Unsubscribe<ApplicationBase, UserChannelViewModel>(this,
				nameof(Tools.Messages.CurrentChannelChanged));

			MessagingCenter.Unsubscribe<SettingsPage>(this, nameof(SettingsViewModel.LanguageChanged));
			MessagingCenter.Unsubscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenHelpAction));
			MessagingCenter.Unsubscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenSettingsAction));
			MessagingCenter.Unsubscribe<ApplicationBase>(this, nameof(Tools.Messages.OpenFeedbackAction));

			MessagingCenter.Unsubscribe<ProfileViewModel>(this, nameof(ProfileViewModel.ChangeChannelIconAction));
			MessagingCenter.Unsubscribe<ApplicationBase>(this, nameof(Tools.Messages.WebServiceExceptionOccured));

			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenBrowserHtml");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenBrowserUri");
			MessagingCenter.Unsubscribe<ApplicationBase, ChannelTypeViewModel>(ApplicationBase.Current, "OpenTypedChannels");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenWidget");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenHubAction");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenChannelAction");

			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "HashtagSearchAction");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenFollowingAction");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "OpenFollowersAction");
			MessagingCenter.Unsubscribe<ApplicationBase, string>(ApplicationBase.Current, "QuoteHubAction");

			MessagingCenter.Unsubscribe<ChatViewModel>(ApplicationBase.Current, "OpenChatAction");

			MessagingCenter.Unsubscribe<ApplicationBase, Uri>(ApplicationBase.Current, "IncomingUrl");
			MessagingCenter.Unsubscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, "ChooseShareAction");
			MessagingCenter.Unsubscribe<ApplicationBase, HubViewModel>(ApplicationBase.Current, "UnshareAction");
		}

		protected override bool OnBackButtonPressed()
		{
			// iOS returns false, leaving the default behavior.
			if (Device.RuntimePlatform == Device.iOS)
				return false;
			// Only the top modal page is inspected, and only when it is a NavigationPageBase.
			// Otherwise the press is left to the default handling.
			var page = Navigation.ModalStack.LastOrDefault() as NavigationPageBase;
			var currentNavigationView = page?.Detail;
			if (currentNavigationView == null)
				return false;
			// At the root of the detail stack, the press is consumed so nothing is popped. Deeper
			// in the stack, one page is popped.
			if (currentNavigationView.Navigation.NavigationStack.Count == 1)
				return true;
			currentNavigationView.Navigation.PopAsync();
			return true;
		}

		/// <summary>
		/// An async void message handler. Without network access, it shows a toast and stops before
		/// any dialog. Cancel or any other sheet result leaves the icon unchanged.
		/// </summary>
		async void getPicture(ProfileViewModel profileViewModel)
		{
			if (!ApplicationBase.IsNetworkReachable)
			{
				UserDialogs.Instance.Toast(BelralioResources.NoInternetConnection);
				return;
			}

			#region Working cover item code

			var takeNewIcon = BelralioResources.TakePhoto;
			var selectNewIcon = BelralioResources.PickPhoto;

			var messageText = BelralioResources.ChooseAction;

			var channelActions = new[] { takeNewIcon, selectNewIcon };

			var action = await DisplayActionSheet(messageText, BelralioResources.Cancel, null, channelActions);
			// Both sources use Large size and quality 90. Taking a photo also uses the front
			// camera and allows cropping.
			var photoQuality = PhotoSize.Large;
			var compresstionQuality = 90;
			if (action == selectNewIcon)
			{
				var item = await CameraService.PickPhotoAsync(new PickMediaOptions
				{
					PhotoSize = photoQuality,
					CompressionQuality = compresstionQuality
				});

				// ChangeIconAsync is not awaited, so the handler finishes before the icon update
				// completes.
				profileViewModel.ChangeIconAsync(item);
			}
			else if (action == takeNewIcon)
			{
				var item = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
				{
					DefaultCamera = CameraDevice.Front,
					AllowCropping = true,
					PhotoSize = photoQuality,
					CompressionQuality = compresstionQuality
				});

				profileViewModel.ChangeIconAsync(item);
			}
			#endregion
		}

		protected virtual async Task OpenHashtag(string hashtag)
		{
			// Looks for the single MainPageBase in the detail stack. With none, nothing happens,
			// and SingleOrDefault throws if there are two.
			var mainPage = Detail?.Navigation.NavigationStack.SingleOrDefault(page => page is MainPageBase) as MainPageBase;
			if (mainPage != null)
				await mainPage.OpenHashtag(hashtag);
		}

		protected virtual async Task OpenChannel(string channelCode)
		{
			var mainPage = Detail?.Navigation.NavigationStack.SingleOrDefault(page => page is MainPageBase) as MainPageBase;
			if (mainPage != null)
				await mainPage.OpenChannel(channelCode);
		}

		/// <summary>
		/// Shared push helper for most handlers. It returns when there is no Detail, or when the
		/// top page's BindingContext equals the new page's, so repeated messages for the same model
		/// don't stack pages. The push itself is posted to the main thread.
		/// </summary>
		private void navigateTo(Page page)
		{
			var navigation = Detail?.Navigation;
			if (navigation == null)
				return;
			var currentPage = navigation.NavigationStack.LastOrDefault();
			if (currentPage != null && currentPage.BindingContext.Equals(page.BindingContext))
				return;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await navigation.PushAsync(page);
			});
		}

		protected override void OnIncomingPayload(NotificationPayload payload)
		{
			// The base handler runs first, and then the payload's Action selects a message to
			// re-send.
			base.OnIncomingPayload(payload);
			var data = payload.Payload;
			if(payload.Action == Common.CoreStandard.Helpers.Actions.OpenUrl)
			{
				object uri;
				if(data.TryGetValue("URI", out uri))
				{
					// The URI entry may hold a Uri or any other object, and the latter is turned
					// into a Uri through its string form.
					MessagingCenter.Send(ApplicationBase.Current, "IncomingUrl", uri as Uri ?? new Uri(uri.ToString()));
				}
			}
			else if (payload.Action == Belralio.Helpers.Actions.HubIncome || payload.Action == Belralio.Helpers.Actions.InChannelHubIncome || payload.Action == Belralio.Helpers.Actions.Reference)
			{
				object hubId = null;
				// Hub notifications navigate only when the user touched them and a non-null HUBID
				// is present.
				if (payload.NotificationInteractionType == NotificationInteractionType.Touch && data != null && data.TryGetValue("HUBID", out hubId) && hubId != null)
				{
					MessagingCenter.Send(ApplicationBase.Current, "OpenHubAction", hubId.ToString());
				}
			}
			// Checked separately from the chains above, not as another else branch.
			if(payload.Action == Belralio.Helpers.Actions.MessageIncome)
			{
				object chatId = null;
				if (payload.NotificationInteractionType == NotificationInteractionType.Touch && data != null && data.TryGetValue("CHATID", out chatId) && chatId != null)
				{
					// Loading chats is moved off the calling thread. openChat is async void, so
					// this task ends at openChat's first await, not when the chat opens.
					Task loadChats = new Task(() =>
					{
						openChat(chatId);
					});
					loadChats.Start();
				}
			}
		}

		private async void openChat(object chatId)
		{
			// Fetches the current channel's chats and matches Id against the payload value's
			// string form. The null-conditional operators let a missing result or list simply end
			// the method.
			Chat chat = (await ChatRepository.GetChats(Settings.CurrentChannelCode))?.Chats?.FirstOrDefault((c) => c.Id == chatId.ToString());
			if(chat != null)
				MessagingCenter.Send(new ChatViewModel(chat), "OpenChatAction");
		}
	}
}

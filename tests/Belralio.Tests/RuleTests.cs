/*
 * Checks rules for feeds, channel lists, reposts, hub lists, view-model factories and page
 * tracking. Each test changes the server store's options or data before signing in through Kit. It
 * runs commands on the app's thread with screen.Invoke and lets the screen settle with an empty
 * Send. It then compares the view models with the requests the server recorded and the data it
 * stores.
 */
using System.Linq;
using Belralio.Factory;
using Belralio.ViewModel;
using Common.CoreStandard;
using Common.CoreStandard.ViewModel;
using Server;
using Xamarin.Forms;
using Xunit;

namespace Belralio.Tests
{
    public class RuleTests
    {
        [Fact]
        public void FeedsPageByTimeUntilAShortPageAndShowEachHubOnce()
        {
            using var phone = new Phone();
            // With PageSize 2, each EVENTS.HOME.GET.PREVIOUS reply holds at most two hubs, so five
            // loads are needed to reach the end.
            phone.Server.Store.Section<Events.Options>("events").PageSize = 2;
            var screen = phone.SignIn();
            var feed = screen.Model<HubFeedViewModel>();
            for (var i = 0; i < 5; i++)
            {
                // The command runs on the app's thread; the empty Send after it lets the screen
                // settle before the next load.
                screen.Invoke(() => feed.LoadPreviousElementsCommand.Execute(null));
                screen.Send(null);
            }
            // The hubs come newest first, and none repeats across the pages.
            Assert.Equal(new[] { "h11", "h9", "h8", "h7", "h6", "h4", "h3", "h2", "h1" }, feed.Elements.Select(h => h.HubId));
            // The last load got a short page, which ends paging.
            Assert.False(feed.HasMoreData);
            // Each of the five loads made exactly one request.
            Assert.Equal(5, phone.Requests().Count(r => r.Method == "EVENTS.HOME.GET.PREVIOUS"));
            feed.RefreshElements().Wait();
            screen.Send(null);
            // Refreshing keeps the nine hubs; it neither drops nor duplicates them.
            Assert.Equal(9, feed.Elements.Count);

            screen.Tap("Sports club");
            var channel = screen.Model<ChannelViewModel>();
            // The channel page shows the very object the feed holds for h9, so one view model
            // serves each hub.
            Assert.Same(feed.Elements.Single(h => h.HubId == "h9"), channel.Elements.Single(h => h.HubId == "h9"));
        }

        [Fact]
        public void ChannelListsPageByOffset()
        {
            using var phone = new Phone();
            phone.Server.Store.Section<Events.Options>("events").PageSize = 2;
            var screen = phone.SignIn();
            screen.Send("tool Search");
            screen.Tap("Culture");
            var list = screen.Model<ChannelListViewModel>();
            Assert.True(list.HasMoreData);
            screen.Invoke(() => list.LoadPreviousElementsCommand.Execute(null));
            screen.Send(null);
            Assert.Equal(2, list.Elements.Count);
            Assert.False(list.HasMoreData);
            // Count carries how many elements were loaded before each request: 0 for the first
            // page, then 2.
            Assert.Equal(new[] { "0", "2" }, phone.Requests().Where(r => r.Method == "EVENTS.CHANNELS.RETRIEVE").Select(r => System.Text.Json.Nodes.JsonNode.Parse(r.Params)["Count"].ToString()));
        }

        [Fact]
        public void ARepostOfARepostSharesTheOriginalAndOwnHubsAreNotReposted()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            var feed = screen.Model<HubFeedViewModel>();
            var own = feed.Elements.Single(h => h.HubId == "h7");
            // h7 is the signed-in user's own hub: it cannot be rehubed and offers no share-status
            // command.
            Assert.False(own.CanBeRehubed);
            Assert.Null(own.ChangeSharedStatus);
            var quote = feed.Elements.Single(h => h.HubId == "h6");
            // h6 is a quote (type Q) whose source is h5.
            Assert.Equal(("Q", "h5"), (quote.HubType, quote.SourceHubId));

            screen.Invoke(() => feed.LoadPreviousElementsCommand.Execute(null));
            screen.Send(null);
            // Taps the Share button that follows the line about Taras's repost.
            screen.Tap("[Share]", "Taras Melnyk has shared a hub");
            Assert.Contains("Our team won 3:1 on Saturday!", screen.Text);
            screen.Send("tool Send");
            // The stored share points at h3, the original, not at the repost itself.
            Assert.Contains(phone.Data<Events.Hub>("hubs"), h => h.Channel == "OLENA" && h.Type == "S" && h.Source == "h3");
            // Both the cached view model and the repository's hub details now mark h3 as rehubed.
            Assert.True(DependencyService.Get<IHubViewModelFactory>().GetViewModel("h3").IsRehubed);
            Assert.True(Repository.HubsRepository.GetHubDetails("OLENA", "h3").Result.IsRehubed);
        }

        [Fact]
        public void ListTagsSplitIntoChannelsAndHashtagsAndKeepTheirIds()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Lists");
            screen.Wait("City life");
            screen.Tap("City life");
            var list = screen.Model<HubListViewModel>();
            // The list's tags are split: channel tags into Channels, hashtag tags into Tags.
            Assert.Equal(new[] { "CITYNEWS" }, list.Channels.Select(t => t.ChannelCode));
            Assert.Equal(new[] { "#theatre" }, list.Tags.Select(t => t.Hashtag));
            screen.Send("tool More");
            screen.Send("Edit the list");
            screen.Send("tool Next");
            Assert.Contains("City news", screen.Text);
            screen.Tap("(ic_action_discard.png)");
            screen.Send("tool Next");
            screen.Tap("(ic_action_discard.png)");
            screen.Send("tool Done");
            // With both the channel and the hashtag discarded, Done refuses the empty list with a
            // toast.
            Assert.Contains("[toast] Add at least one channel or hashtag", phone.Output.ToString());
            screen.Type("(Search hashtags)", "foot");
            // Picks row 1 of the element whose line holds "list", which shows the hashtag search
            // results.
            screen.Send("row " + screen.N("list") + " 1");
            screen.Send("tool Done");
            var stored = phone.Data<Events.HubList>("hubLists").Single(l => l.Id == 1);
            // The stored list keeps only the chosen hashtag, compared as (Id, Channel, Hashtag).
            Assert.Equal(new (int, string, string)[] { (5, null, "#football") }, stored.Tags.Select(t => (t.Id, t.Channel, t.Hashtag)));
        }

        [Fact]
        public void FactoriesKeepOneViewModelPerKeyUntilTheServiceUrlChanges()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            var hubs = DependencyService.Get<IHubViewModelFactory>();
            var channels = DependencyService.Get<IChannelViewModelFactory>();
            var lists = DependencyService.Get<IHubListViewModelFactory>();
            var profiles = DependencyService.Get<IProfileViewModelFactory>();
            var userChannels = DependencyService.Get<IUserChannelViewModelFactory>();
            // One view model from each factory, taken before the URL changes.
            var before = new object[] { hubs.GetViewModel("h9"), channels.GetViewModel("sports"), lists.GetViewModel(1), profiles.GetViewModel("olena"), userChannels.GetViewModel("OLENA") };
            Assert.Same(before[0], screen.Model<HubFeedViewModel>().Elements.Single(h => h.HubId == "h9"));
            // Asking the factories again with the same keys gives back the same instances.
            Assert.Equal(before, new object[] { hubs.GetViewModel("h9"), channels.GetViewModel("sports"), lists.GetViewModel(1), profiles.GetViewModel("olena"), userChannels.GetViewModel("OLENA") });

            // UrlChanged is sent on the app's thread, as the URL settings would send it.
            screen.Invoke(() => MessagingCenter.Send(ApplicationBase.Current, "UrlChanged", new UrlSettingsViewModel.WebServiceURLViewModel()));
            var after = new object[] { hubs.GetViewModel("h9"), channels.GetViewModel("sports"), lists.GetViewModel(1), profiles.GetViewModel("olena"), userChannels.GetViewModel("OLENA") };
            // Every factory now returns a new instance for the same key.
            Assert.All(before.Zip(after), pair => Assert.NotSame(pair.First, pair.Second));
        }

        [Fact]
        public void PagesAreNotTrackedWhenThePropertiesSaySo()
        {
            using var phone = new Phone();
            // TrackPages false in the server's options must stop the app sending EVENTS.TRACKPAGE
            // when a page opens.
            phone.Server.Store.Section<Events.Options>("events").TrackPages = false;
            var screen = phone.SignIn();
            screen.Tap("tab: Profile");
            Assert.DoesNotContain(phone.Requests(), r => r.Method == "EVENTS.TRACKPAGE");
        }
    }
}

/*
 * xUnit tests that sign in through Phone.SignIn and walk the feed, hubs, channels, lists, search,
 * help, page tracking and sign-out through screen commands. Each test makes its own Phone, acts
 * through Tap, Type and Send, and then checks the screen text, the view model of the page shown
 * and the records the phone's server stored. They call SignIn directly rather than Start, so the
 * static app caches are not reset first. Hub ids such as h2 or h8 name seeded server records, and
 * the expected orders depend on that seed.
 */
using System;
using System.Linq;
using Belralio.ViewModel;
using Common.CoreStandard;
using Server;
using Xamarin.Forms;
using Xunit;
using Settings = Belralio.Settings;

namespace Belralio.Tests
{
    public class JobTests
    {
        [Fact]
        public void J01_SignsInToTheMainTabsOfTheFirstChannel()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            Assert.Contains("== Feed (HubFeedPage) [menu] ==", screen.Text);
            Assert.Contains("tab: Chats", screen.Text);
            Assert.Contains("The city park reopens after repairs.", screen.Text);
            // The first channel of the user becomes the acting one, and both of the user's
            // channels are offered in this order.
            Assert.Equal("OLENA", Settings.CurrentChannelCode);
            Assert.Equal(new[] { "OLENA", "CITYDESK" }, Settings.Properties.AvailableChannels.Select(c => c.Code));
        }

        [Fact]
        public void J01_AUserWithNoChannelGetsTheErrorPage()
        {
            using var phone = new Phone();
            // Clearing that channel's users leaves the login with no channel, which must lead to
            // the error page instead of the tabs.
            phone.Channel("TARAS").Users.Clear();
            var screen = phone.SignIn("TARAS", "taras1");
            Assert.Contains("== Error (ErrorPage) ==", screen.Text);
            Assert.Contains("You have no channels", screen.Text);
        }

        [Fact]
        public void J02_SwitchesTheActingChannelFromTheMenu()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("menu");
            screen.Tap("City desk");
            // Wait with false waits until the Chats tab is gone, since the other channel's tabs
            // have none.
            screen.Wait("tab: Chats", false);
            Assert.Equal("CITYDESK", Settings.CurrentChannelCode);
            Assert.DoesNotContain("tab: Chats", screen.Text);
            Assert.Contains("Premiere of \"The Forest Song\"", screen.Text);
        }

        [Fact]
        public void J03_ReadsTheHomeFeedPageByPageAndNewerHubsOnRefresh()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            var feed = screen.Model<HubFeedViewModel>();
            // Runs the paging command on the UI thread; Send(null) then re-reads the screen after
            // it settles.
            screen.Invoke(() => feed.LoadPreviousElementsCommand.Execute(null));
            screen.Send(null);
            Assert.Equal(new[] { "h11", "h9", "h8", "h7", "h6", "h4", "h3", "h2", "h1" }, feed.Elements.Select(h => h.HubId));
            // The feed holds exactly these hubs in this order and reports no further pages.
            Assert.False(feed.HasMoreData);
            Assert.Contains("Taras Melnyk has shared a hub", screen.Text);

            // A hub added on the server with the current time must be fetched by the refresh and
            // put first, growing the list from 9 to 10.
            phone.Data<Events.Hub>("hubs").Add(new Events.Hub { Id = "new", Channel = "SPORTS", Content = "Cup final tonight!", Time = DateTime.UtcNow });
            feed.RefreshElements().Wait();
            Assert.Contains("Cup final tonight!", screen.Send(null));
            Assert.Equal("new", feed.Elements[0].HubId);
            Assert.Equal(10, feed.Elements.Count);
        }

        [Fact]
        public void J04_OpensAHubWithItsCommentsAndAddsOne()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            // Sends the same MessagingCenter message the app uses to open a hub by id, on the UI
            // thread.
            screen.Invoke(() => MessagingCenter.Send(ApplicationBase.Current, "OpenHubAction", "h2"));
            Assert.Contains("Is the bus route changed too?", screen.Wait("Is the bus route changed too?"));
            screen.Type("(Your comment)", "Thank you!");
            screen.Tap("[send.png]");
            var comment = phone.Data<Events.Message>("messages").Last();
            Assert.Equal(("h2", "OLENA", "Thank you!"), (comment.ChatId, comment.Channel, comment.Content));
            // The new comment becomes the first element of the hub's model.
            Assert.Equal(comment.Id, screen.Model<HubViewModel>().Elements[0].Id);
        }

        [Fact]
        public void J05_PostsAHubFromTheProfile()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Profile");
            screen.Send("tool Write a hub");
            // The partial hashtag brings up suggestions; picking row 1 of the list completes it.
            screen.Type("(Enter a message)", "Clean-up at 10:00 #ci");
            screen.Send("row " + screen.N("list") + " 1");
            Assert.Contains("\"Clean-up at 10:00 #city\"", screen.Text);
            screen.Send("tool Send");
            Assert.Contains("== Profile (ProfilePage)", screen.Text);
            Assert.Contains("Clean-up at 10:00 #city", screen.Text);
            // The hub is stored once, under the own channel with type C.
            Assert.Equal(("OLENA", "C"), phone.Data<Events.Hub>("hubs").Where(h => h.Content == "Clean-up at 10:00 #city").Select(h => (h.Channel, h.Type)).Single());
            // The profile's hub count rises to 2 with the new hub.
            Assert.Equal(2, screen.Model<ProfileViewModel>().HubsQt);
        }

        [Fact]
        public void J06_RepostsAHubAsItIsAndQuotesAnother()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            // Taps Share in the row that holds that text, which opens the repost page.
            screen.Tap("[Share]", "Rain and wind");
            Assert.Contains("== Repost (AddHubPage)", screen.Text);
            screen.Send("tool Send");
            screen.Wait("Training moves");
            screen.Tap("[Share]", "Training moves");
            screen.Type("(Add a comment to the repost)", "See you there");
            screen.Send("tool Send");
            var mine = phone.Data<Events.Hub>("hubs").Where(h => h.Channel == "OLENA" && h.Source != null).Select(h => (h.Type, h.Source, h.Content));
            // A plain repost stores type S, the source id and no content; a quote stores type Q,
            // its source and the comment.
            Assert.Equal(new[] { ("S", "h8", (string)null), ("Q", "h9", "See you there") }, mine);
            var feed = screen.Model<HubFeedViewModel>();
            // Both source hubs are marked as reposted in the feed.
            Assert.True(feed.Elements.Where(h => h.HubId == "h8" || h.HubId == "h9").All(h => h.IsRehubed));
        }

        [Fact]
        public void J07_UndoesARepost()
        {
            using var phone = new Phone();
            // Seeds a repost of h8 by the own channel, so Share on h8 offers to delete it.
            phone.Data<Events.Hub>("hubs").Add(new Events.Hub { Id = "s1", Channel = "OLENA", Type = "S", Source = "h8", Time = DateTime.UtcNow });
            var screen = phone.SignIn();
            Assert.Contains("Olena Kovalenko has shared a hub", screen.Text);
            screen.Tap("[Share]", "Rain and wind");
            screen.Send("Delete");
            Assert.DoesNotContain(phone.Data<Events.Hub>("hubs"), h => h.Source == "h8");
            Assert.DoesNotContain("Olena Kovalenko has shared a hub", screen.Text);
            // Undoing clears the repost mark on the source hub.
            Assert.False(screen.Model<HubFeedViewModel>().Elements.Single(h => h.HubId == "h8").IsRehubed);
        }

        [Fact]
        public void J08_MarksAFavouriteAndReadsTheFavourites()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("[Favorites]", "The city park reopens");
            // Marking a hub stores a favourite for the own channel.
            Assert.Contains(phone.Data<Events.Favorite>("hubFavorites"), f => f.Channel == "OLENA" && f.Hub == "h11");
            screen.Tap("tab: Profile");
            screen.Tap("FAVORITES");
            Assert.Contains("== Favorites (FavoritesHubFeedPage)", screen.Text);
            // The favourites list holds these hubs in this order.
            Assert.Equal(new[] { "h11", "h5", "h1" }, screen.Model<FavoriteHubFeedViewModel>().Elements.Select(h => h.HubId));
            screen.Tap("[Favorites]", "Premiere of");
            // Tapping the mark again removes that favourite.
            Assert.DoesNotContain(phone.Data<Events.Favorite>("hubFavorites"), f => f.Hub == "h5");
        }

        [Fact]
        public void J09_OpensAChannelFromACard()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("Sports club");
            Assert.Contains("== Channel (ChannelPage)", screen.Text);
            Assert.Contains("@sports", screen.Text);
            Assert.Contains("Matches, training and results", screen.Text);
            Assert.Contains("Our team won 3:1 on Saturday!", screen.Text);
            screen.Send("open belralio://channel?code=TARAS");
            // The URL is changed after the link opens but before Send, so only the send fails and
            // must end on the error page without a crash marker.
            Common.CoreStandard.Helpers.Settings.Url = "http://127.0.0.1:9/";
            screen.Wait("@taras");
            screen.Send("tool Send");
            Assert.Contains("Unable to connect to the server", screen.Wait("ExceptionPage"));
            Assert.DoesNotContain("[crash]", phone.Output.ToString());
        }

        [Fact]
        public void J10_UnfollowsAndFollowsAChannel()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("Sports club");
            screen.Tap("[Unsubscribe]");
            screen.Send("Yes");
            Assert.DoesNotContain("SPORTS", phone.Channel("OLENA").Follows);
            // Unsubscribing is confirmed first and drops the channel's follower count to 1.
            Assert.Equal(1, screen.Model<ChannelViewModel>().FollowersQt);
            screen.Tap("[Subscribe]");
            Assert.Contains("SPORTS", phone.Channel("OLENA").Follows);
            Assert.Contains("[Unsubscribe]", screen.Text);
        }

        [Fact]
        public void J11_TurnsAChannelsNotificationsOnAndOff()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("Sports club");
            screen.Send("tool Notifications");
            screen.Send("Receive notifications");
            // The own channel is added to the followed channel's Notify list, and removed again
            // below.
            Assert.Contains("SPORTS", phone.Channel("OLENA").Notify);
            screen.Send("tool Notifications");
            screen.Send("Do not receive notifications");
            Assert.DoesNotContain("SPORTS", phone.Channel("OLENA").Notify);
        }

        [Fact]
        public void J12_ListsFollowingAndFollowers()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Profile");
            screen.Tap("FOLLOWING");
            Assert.Contains("== Following (ChannelListPage)", screen.Text);
            // The codes are sorted here, so the check does not depend on the order shown.
            Assert.Equal(new[] { "citynews", "sports", "taras" }, screen.Model<ChannelListViewModel>().Elements.Select(c => c.Code).OrderBy(c => c));
            screen.Send("back");
            screen.Tap("FOLLOWERS");
            Assert.Equal(new[] { "taras" }, screen.Model<ChannelListViewModel>().Elements.Select(c => c.Code));
            screen.Tap("Taras Melnyk");
            Assert.Contains("== Channel (ChannelPage)", screen.Text);
        }

        [Fact]
        public void J13_FindsChannelsByTypeAndByName()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("tool Search");
            Assert.Contains("Bots", screen.Text);
            // Channel types are offered for search, but not the Service type.
            Assert.DoesNotContain("Service", screen.Text);
            screen.Tap("Culture");
            Assert.Contains("== Culture (ChannelListPage)", screen.Text);
            Assert.Contains("City library", screen.Text);
            Assert.Contains("Drama theatre", screen.Text);
            screen.Send("back");
            screen.Type("(Search channels)", "spo");
            screen.Wait("@sports");
            // The prefix search leaves a single channel in the list.
            Assert.Equal(new[] { "sports" }, screen.Model<ChannelListViewModel>().Elements.Select(c => c.Code));
        }

        [Fact]
        public void J14_SearchesHubsByAHashtagAndKeepsTheSearchAsAList()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("tool Search");
            screen.Tap("tab: Hubs");
            screen.Type("(Search hubs)", "#ci");
            Assert.Contains("#city", screen.Text);
            screen.Send("row " + screen.N("list") + " 1");
            // Picking the suggested hashtag lists the hubs that carry it, in this order.
            Assert.Equal(new[] { "h11", "h7", "h2", "h1" }, screen.Model<Belralio.ViewModels.SearchHubsViewModel>().Elements.Select(h => h.HubId));
            screen.Send("tool Add a list");
            Assert.Contains("[toast] The list is created", phone.Output.ToString());
            // The saved search becomes a list of the own channel named after the hashtag, with
            // that one tag.
            Assert.Contains(phone.Data<Events.HubList>("hubLists"), l => l.Name == "#city" && l.Channel == "OLENA" && l.Tags.Single().Hashtag == "#city");
        }

        [Fact]
        public void J15_ReadsAHubList()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Lists");
            screen.Wait("City life");
            Assert.Contains("Company sports", screen.Text);
            screen.Tap("City life");
            Assert.Contains("== City life (HubListFeedPage)", screen.Text);
            // Only the first five hubs of the list are checked.
            Assert.Equal(new[] { "h11", "h10", "h8", "h5", "h2" }, screen.Model<HubListViewModel>().Elements.Select(h => h.HubId).Take(5));
        }

        [Fact]
        public void J16_CreatesAndEditsAList()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Lists");
            screen.Wait("City life");
            screen.Send("tool Add a new list");
            screen.Type("(List name)", "Reading");
            screen.Send("tool Next");
            screen.Type("(Search channels)", "lib");
            // Each search step picks row 1 of its list: first a channel, then a hashtag.
            screen.Send("row " + screen.N("list") + " 1");
            screen.Send("tool Next");
            screen.Type("(Search hashtags)", "thea");
            screen.Send("row " + screen.N("list") + " 1");
            screen.Send("tool Done");
            var list = phone.Data<Events.HubList>("hubLists").Single(l => l.Name == "Reading");
            // A channel tag keeps only the channel's code, and a hashtag tag only the hashtag.
            Assert.Equal(new (string, string)[] { ("LIBRARY", null), (null, "#theatre") }, list.Tags.Select(t => (t.Channel, t.Hashtag)));
            screen.Wait("Reading");
            screen.Tap("Reading");
            screen.Send("tool More");
            screen.Send("Edit the list");
            screen.Type("(List description)", "Books and stage");
            screen.Send("tool Next");
            // Both Next steps leave the tags as they are, so the count stays 2.
            screen.Send("tool Next");
            screen.Send("tool Done");
            Assert.Equal("Books and stage", list.Info);
            Assert.Equal(2, list.Tags.Count);
        }

        [Fact]
        public void J17_DeletesAListAndTurnsOnAListsNotificationsAndSettings()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Lists");
            screen.Wait("City life");
            // Opens the Delete menu of that list's row, then confirms.
            screen.Tap("(menu Delete)", "City life");
            screen.Send("Yes");
            Assert.DoesNotContain("City life", screen.Text);
            Assert.DoesNotContain(phone.Data<Events.HubList>("hubLists"), l => l.Name == "City life");
            screen.Tap("Company sports");
            screen.Send("tool Notifications");
            screen.Send("Receive notifications");
            // With the other list deleted only one remains, which Single relies on; turning
            // notifications on stores the own channel.
            Assert.Equal(new[] { "OLENA" }, phone.Data<Events.HubList>("hubLists").Single().Notify);
            screen.Send("tool More");
            screen.Send("List settings");
            // List settings opens the workplace widget with the ticket in the external browser, as
            // written to the output.
            Assert.Contains($"[browser] {phone.Server.BaseUrl}/widget?id=workplace&ticket=", phone.Output.ToString());
        }

        [Fact]
        public void J28_ShowsTheHelpPage()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("menu");
            screen.Tap("Help");
            Assert.Contains($"web: {phone.Server.BaseUrl}/content/belralio-help.html", screen.Text);
            // The help page shows the server's file, which the store holds under that name.
            Assert.Contains("Belralio help", System.Text.Encoding.UTF8.GetString(phone.Server.Store.Files["belralio-help.html"]));
        }

        [Fact]
        public void J31_TracksThePagesShown()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Tap("tab: Profile");
            // views is the store's live list, so the polling below sees entries added later; it is
            // read under a lock on the store.
            var views = phone.Server.Store.Section<System.Collections.Generic.List<System.Text.Json.Nodes.JsonObject>>("pageViews");
            // The page view is sent without waiting for its answer.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => { lock (phone.Server.Store) return views.Any(v => (string)v["PAGE"] == "ProfilePage" && (string)v["CHANNELCODE"] == "OLENA" && (string)v["APPID"] == "BELRALIO"); }, 5000));
        }

        [Fact]
        public void J32_SignsOut()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("menu");
            screen.Tap("Exit");
            // Signing out returns to the login page.
            screen.Send("Sign out");
            Assert.Contains("== Sign in (LoginPage)", screen.Text);
            // The server drops the session some time later, so Sessions is polled for up to 5 s.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => phone.Server.Store.Sessions.IsEmpty, 5000));
        }
    }
}

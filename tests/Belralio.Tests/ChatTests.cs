/*
 * Extension helpers and xUnit tests that drive the app through a text screen bound to a Phone with
 * its own server. Start clears three private static fields by reflection before signing in, so
 * each test gets fresh SignalR services, fresh chat pages and a reminders sync that runs again.
 * Open walks to a chat through the Chats tab and returns the view model of the page then shown.
 * Call posts a JSON request to the phone's server under a separate session of another login, which
 * lets a test push messages into the signed-in user's chats. Tests then check both the screen text
 * and the records the server stored, read through phone.Data and phone.Chat.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using Belralio.ViewModel;
using Server;
using Xunit;
using Settings = Belralio.Settings;

namespace Belralio.Tests
{
    /// <summary>
    /// Extension methods on the screen and on Phone, so each test reads as a plain sequence of user
    /// steps.
    /// </summary>
    static class Chats
    {
        /// <summary>Opens the chat of that name from the Chats tab.</summary>
        public static ChatViewModel Open(this Xamarin.Forms.Platform.Android.ConsoleScreen screen, string name, string shown)
        {
            screen.Tap("tab: Chats");
            // Waits for the chat's row before tapping it, because the list fills in after the tab
            // shows; tapping earlier would find nothing.
            screen.Wait(name);
            screen.Tap(name);
            // Waiting for a text known to be in the chat makes sure the model returned below is
            // the chat page's and not the list's.
            screen.Wait(shown);
            return screen.Model<ChatViewModel>();
        }

        /// <summary>A server call of another user's phone, with a session of its own.</summary>
        public static string Call(this Phone phone, string login, string method, object parameters)
        {
            // A new sign-in for the given login yields a ticket of its own, so the call runs as
            // that user while the phone stays signed in as its own user.
            var ticket = phone.Server.Store.SignIn(phone.Server.Store.UserByLogin(login), "BELRALIO").Ticket;
            using var http = new HttpClient();
            // The body is a JSON object with method, params and ticket; @params is needed because
            // params is a C# keyword, and the serializer still writes the name as params.
            var body = new StringContent(JsonSerializer.Serialize(new { method, @params = parameters, ticket }), Encoding.UTF8, "application/json");
            // Blocks on Result for both the post and the read, and returns the raw response text
            // whatever the status code; callers parse it themselves, as the SignalR test does.
            return http.PostAsync(phone.Server.BaseUrl, body).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Signs in to an app that keeps nothing of the apps of earlier tests (as a new process): push connection, chat pages, reminders' sync.</summary>
        public static Xamarin.Forms.Platform.Android.ConsoleScreen Start(this Phone phone, string login = "OLENA", string password = "olena1")
        {
            // These fields are statics that outlive a single test in the shared test process; left
            // as they are, a later test would reuse an earlier test's SignalR services or chat
            // pages, or skip the reminders sync.
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            ((IDictionary)typeof(SignalR.Core.Services.SignalServices).GetField("ServicesCache", statics).GetValue(null)).Clear();
            // The cache type is looked up by name in the app's assembly, and setting its _instance
            // to null drops pages built for earlier tests.
            typeof(App).Assembly.GetType("Belralio.Tools.ChatPageCache").GetField("_instance", statics).SetValue(null, null);
            // Setting the flag back to false makes the main page read the reminders again, which
            // the reminders test waits for.
            typeof(Belralio.View.MainPage).GetField("_remindersSynchronized", statics).SetValue(null, false);
            return phone.SignIn(login, password);
        }

        /// <summary>
        /// Returns null when no stored chat has that id; SingleOrDefault throws if two share it.
        /// </summary>
        public static Events.Chat Chat(this Phone phone, string id) => phone.Data<Events.Chat>("chats").SingleOrDefault(c => c.Id == id);
    }

    /// <summary>
    /// Each test builds its own Phone in a using block, so its server data and app state end with
    /// the test.
    /// </summary>
    public class ChatTests
    {
        [Fact]
        public void J18_ListsTheChatsByTheirLastMessage()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Tap("tab: Chats");
            screen.Wait("Clean-up team");
            // N gives the position of a text on the screen, so the comparisons check order: the
            // dialog's row and its last message come before the group's row.
            Assert.True(screen.N("Taras Melnyk") < screen.N("See you at the clean-up.") && screen.N("See you at the clean-up.") < screen.N("Clean-up team"));
            Assert.Contains("We meet at the park gate at 10:00.", screen.Text);
        }

        [Fact]
        public void J19_CreatesADialogWithAChannelFound()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Tap("tab: Chats");
            // Opens the search page from the toolbar; the typed text is only a prefix of the bot's
            // name.
            screen.Send("tool Search");
            screen.Type("(Search channels)", "weath");
            screen.Wait("Weather bot");
            screen.Tap("Weather bot");
            Assert.Contains("== Weather bot (SignalRChatPage)", screen.Wait("SignalRChatPage"));
            // The new dialog is taken as the last stored chat, so this relies on creation
            // appending it.
            var chat = phone.Data<Events.Chat>("chats").Last();
            // Members are joined in stored order: the own login first, then the bot's.
            Assert.Equal((true, "OLENA WEATHER"), (chat.IsDialog, string.Join(" ", chat.Members)));
            Assert.Equal(chat.Id, screen.Model<ChatViewModel>().ChatId);
        }

        [Fact]
        public void J20_SendsAMessageAndReadsOlderOnes()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            var chat = screen.Open("Taras Melnyk", "See you at the clean-up.");
            // Older messages are not on the screen until the list is pulled.
            Assert.DoesNotContain("Hi Taras!", screen.Text);
            screen.Type("entry: ()", "On my way");
            screen.Tap("[send.png]");
            var sent = phone.Data<Events.Message>("chatMessages").Last();
            // The message is stored under the opened chat's id with the own channel as sender.
            Assert.Equal(("ch1", "OLENA", "On my way"), (sent.ChatId, sent.Channel, sent.Content));
            // The chat model's last element carries the id the server gave the sent message.
            Assert.Equal(sent.Id, chat.Elements.Last().Id);
            // Pulls the list at its screen position, which loads the older messages.
            screen.Send("pull " + screen.N("list"));
            Assert.Contains("Hi Taras! Do you have photos of Saturday's match?", screen.Wait("Hi Taras!"));
            Assert.Equal(8, chat.Elements.Count);
        }

        [Fact]
        public void J20_AnswersAMessageBeforeAnythingIsTyped()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Open("Taras Melnyk", "See you at the clean-up.");
            // Opens the Answer menu of the row that holds that message.
            screen.Tap("(menu Answer)", "See you at the clean-up.");
            screen.Send("Answer");
            // Answering fills the entry with the author's handle and a comma while nothing has
            // been typed yet.
            Assert.Contains("entry: \"@taras, \"", screen.Text);
        }

        [Fact]
        public void J20_ShowsAMessagePushedOverSignalR()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            var chat = screen.Open("Taras Melnyk", "See you at the clean-up.");
            // Polls up to 50 times at 100 ms, about 5 s, until the hub has a subscriber under that
            // key; a message sent before the app subscribes would not be pushed to it.
            for (var i = 0; i < 50 && !phone.Server.Hub.Subscribers("1").Any(); i++)
                Thread.Sleep(100);
            // Sent as the other user with a session of its own, so the message reaches the open
            // chat only through the push.
            var reply = phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "The gloves are in my car.", CHANNELCODE = "TARAS", CHATID = "ch1" });
            Assert.Contains("The gloves are in my car.", screen.Wait("The gloves are in my car."));
            // The id from the server's reply must match the chat's last element, tying the shown
            // message to the one the server created.
            Assert.Equal(JsonDocument.Parse(reply).RootElement.GetProperty("MESSAGE").GetProperty("ID").GetString(), chat.Elements.Last().Id);
            screen.Send("back");
            // The second push goes to the group chat while the chat list is on screen.
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "Bring a rake.", CHANNELCODE = "TARAS", CHATID = "ch2" });
            screen.Wait("Bring a rake.");
            // The group's row now shows the pushed message with its sender's name as its preview.
            Assert.True(screen.N("Clean-up team") < screen.N("Taras Melnyk: Bring a rake."));
            screen.N("Taras Melnyk", screen.N("Bring a rake."));
        }

        [Fact]
        public void J21_AnswersABotsQuestionAndDeletesAMessage()
        {
            using var phone = new Phone();
            // Seeds a dialog with the bot before the app starts, so the chat list already holds
            // it.
            phone.Data<Events.Chat>("chats").Add(new Events.Chat { Id = "b1", IsDialog = true, Initiator = "OLENA", Members = { "OLENA", "WEATHER" }, Time = DateTime.UtcNow });
            var screen = phone.Start();
            screen.Open("Weather bot", "[command.png]");
            screen.Tap("[command.png]");
            screen.Tap("[Forecast]");
            screen.Wait("[Odesa]");
            Assert.Contains("Which city?", screen.Text);
            screen.Tap("[Odesa]");
            Assert.Contains("Tomorrow in Odesa: 18°C", screen.Wait("Tomorrow in Odesa"));
            // The city buttons go away once one is answered.
            Assert.DoesNotContain("[Odesa]", screen.Text);
            // Tapping the user's own answer opens its menu, from which it is deleted.
            screen.Tap("Odesa");
            screen.Send("Delete");
            // Deleting removes the message from the server's store as well as from the screen.
            Assert.DoesNotContain(phone.Data<Events.Message>("chatMessages"), m => m.Content == "Odesa");
            // The model keeps the command, the question and the reply in order, without the
            // deleted answer.
            Assert.Equal(new[] { "/forecast", "Which city?", "Tomorrow in Odesa: 18°C, light rain in the evening." }, screen.Model<ChatViewModel>().Elements.Select(m => m.Description));
            screen.Send("back");
            // Pointing the server URL elsewhere makes reopening the chat fail; the app must then
            // show the error page and write no crash marker to the output.
            Common.CoreStandard.Helpers.Settings.Url = "http://127.0.0.1:9/";
            screen.Tap("Weather bot");
            Assert.Contains("Unable to connect to the server", screen.Wait("ExceptionPage"));
            Assert.DoesNotContain("[crash]", phone.Output.ToString());
        }

        [Fact]
        public void J22_ChangesAGroupsMembersAndThemeAndLeavesIt()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Open("Clean-up team", "park gate");
            screen.Send("tool Settings");
            // Removing the only other member and confirming leaves nobody else in the group.
            screen.Tap("Taras Melnyk");
            screen.Send("Yes");
            screen.Send("tool Done");
            // Done is then refused with a toast, and the stored members stay unchanged.
            Assert.Contains("[toast] Add at least one member", phone.Output.ToString());
            Assert.Equal(new[] { "OLENA", "TARAS" }, phone.Chat("ch2").Members);
            screen.Tap("[Add members]");
            screen.Type("(Search channels)", "wea");
            screen.Wait("Weather bot");
            screen.Tap("Weather bot");
            screen.Send("tool Done");
            // The entry shows the current theme; typing into it renames the group.
            screen.Type("entry: \"Clean-up team\"", "Clean-up crew");
            screen.Send("tool Done");
            Assert.Contains("== Clean-up crew (SignalRChatPage)", screen.Text);
            // The rename and the added bot are both stored, the removed member gone.
            Assert.Equal(("Clean-up crew", "OLENA WEATHER"), (phone.Chat("ch2").Theme, string.Join(" ", phone.Chat("ch2").Members)));
            screen.Send("tool Leave the chat");
            screen.Send("Leave the chat");
            // Leaving removes the own login, so only the bot is left.
            Assert.Equal(new[] { "WEATHER" }, phone.Chat("ch2").Members);
            // Wait with false waits until the text is gone from the screen.
            Assert.DoesNotContain("Clean-up crew", screen.Wait("Clean-up crew", false));

            screen.Open("Taras Melnyk", "See you at the clean-up.");
            screen.Send("tool Settings");
            screen.Send("Do not receive notifications");
            // Muting the dialog leaves only the other member in its Notify list.
            Assert.Equal(new[] { "TARAS" }, phone.Chat("ch1").Notify);
        }

        [Fact]
        public void J23_ReadsTheNotificationsAndOpensTheHubOfOne()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Tap("tab: Profile");
            screen.Tap("NOTIFICATIONS");
            screen.Send("ok");
            screen.Send("ok");
            // The comment notification is listed above the follow notification.
            Assert.True(screen.N("commented on your hub: Count me in!") < screen.N("now follows your channel"));
            screen.Tap("commented on your hub");
            Assert.Contains("== Hub (HubPage)", screen.Text);
            Assert.Contains("Looking for volunteers for the city clean-up.", screen.Text);
            // The hub's comments show only after the page loads them, hence the wait.
            Assert.Contains("Count me in!", screen.Wait("Count me in!"));
        }

        [Fact]
        public void J24_ShowsTheProfileAndOpensTheWorkplace()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Tap("tab: Profile");
            Assert.Contains("@olena", screen.Text);
            Assert.Contains("Editor at the city desk", screen.Text);
            var profile = screen.Model<ProfileViewModel>();
            // Following, favourites and notification counts that follow from the seeded data.
            Assert.Equal((3, 2, 2), (profile.FollowingQt, profile.FavoritesCount, profile.NotificationsCount));
            screen.Tap("[My workplace]");
            screen.Wait("WebBrowserPage");
            // The workplace page loads the server's widget URL with the session ticket appended.
            Assert.Contains($"{phone.Server.BaseUrl}/widget?id=workplace&ticket=", ((Common.CoreStandard.View.WebBrowserPage)screen.Page()).Html);
        }

        [Fact]
        public void J25_ChangesTheAvatarToAPickedPhoto()
        {
            using var phone = new Phone();
            var photo = Path.Combine(phone.Home, "me.png");
            // A small file in the phone's home folder whose bytes are compared with the upload
            // below.
            File.WriteAllBytes(photo, new byte[] { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3 });
            // The picker stub returns this path; the finally block clears it so later tests do not
            // pick it.
            Plugin.FilePicker.CrossFilePicker.PickedPath = photo;
            try
            {
                var screen = phone.Start();
                screen.Tap("tab: Profile");
                // Taps the element one position above OK.
                screen.Send("tap " + (screen.N("OK") - 1));
                screen.Send("Pick a photo");
                // The upload runs in the background, so this polls up to about 5 s for the stored
                // icon to change from its seeded value.
                for (var i = 0; i < 50 && phone.Channel("OLENA").Icon == "olena.png"; i++)
                    Thread.Sleep(100);
                var icon = phone.Channel("OLENA").Icon;
                screen.Send(null);
                Assert.StartsWith("avatar-olena-", icon);
                // The server must hold exactly the picked bytes under the new icon name.
                Assert.Equal(File.ReadAllBytes(photo), phone.Server.Store.Files[icon]);
                var profile = screen.Model<ProfileViewModel>();
                // Both the profile model and the app-wide current channel must take up the new
                // icon.
                Assert.True(SpinWait.SpinUntil(() => profile.Icon == icon && Settings.CurrentChannel.Icon == icon, 5000));
            }
            finally
            {
                Plugin.FilePicker.CrossFilePicker.PickedPath = null;
            }
        }

        [Fact]
        public void J26_SendsFeedback()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Send("menu");
            screen.Tap("Feedback");
            screen.Wait("Suggestion");
            // pick takes the picker's screen position and the option's text.
            screen.Send($"pick {screen.N("picker")} Suggestion");
            screen.Type("editor:", "A dark theme, please");
            screen.Tap("[Send]");
            // Single fails unless exactly one appeal was stored.
            var sent = phone.Server.Store.Section<System.Collections.Generic.List<System.Text.Json.Nodes.JsonObject>>("appealsSent").Single();
            // The stored appeal carries the chosen type's code, the typed text and the app id.
            Assert.Equal(("3", "A dark theme, please", "BELRALIO"), (sent["MESSAGETYPE"].ToString(), sent["MESSAGETEXT"].ToString(), sent["APPID"].ToString()));
            Assert.Contains("[toast] Message is sent", phone.Output.ToString());
        }

        [Fact]
        public void J27_ChangesTheSettings()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Send("menu");
            screen.Tap("Settings");
            // After the three changes the settings hold Ukrainian, sound off and an empty list of
            // shown tips.
            screen.Send($"toggle {screen.N("switch Sound")}");
            screen.Send($"pick {screen.N("picker Choose a language")} Ukrainian");
            screen.Send($"toggle {screen.N("switch Study mode")}");
            Assert.Equal(("uk", false), (Common.CoreStandard.Helpers.Settings.Culture, Common.CoreStandard.Helpers.Settings.Sound));
            Assert.Empty(Common.CoreStandard.Helpers.Settings.ShowedTips);
            // The language change asks for a restart with a toast.
            Assert.Contains("[toast] Restart the app to apply the change", phone.Output.ToString());
        }

        [Fact]
        public void J29_ReadsTheRemindersOnceTheMainPageShows()
        {
            using var phone = new Phone();
            // Start resets the reminders flag, so the main page asks the server for them again.
            phone.Start();
            // The request is sent after the main page shows, so it is polled for up to about 5 s.
            for (var i = 0; i < 50 && !phone.Requests().Any(r => r.Method == "REMINDERS.RETRIEVEALL"); i++)
                Thread.Sleep(100);
            Assert.Contains(phone.Requests(), r => r.Method == "REMINDERS.RETRIEVEALL");
            // The reminder becomes a local notification, written to the output, some time after
            // the request.
            for (var i = 0; i < 50 && !phone.Output.ToString().Contains("[notification 1]"); i++)
                Thread.Sleep(100);
            Assert.Contains("[notification 1] 2025-05-17", phone.Output.ToString());
            Assert.Contains("City clean-up: Bring gloves", phone.Output.ToString());
        }

        [Fact]
        public void J30_ShowsTheErrorPageWhenTheServerIsGone()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            // The URL is changed after sign-in, so only opening the Chats tab fails.
            Common.CoreStandard.Helpers.Settings.Url = "http://127.0.0.1:9/";
            screen.Tap("tab: Chats");
            Assert.Contains("== Error (ExceptionPage) ==\n1. Unable to connect to the server", screen.Wait("ExceptionPage"));
        }

        [Fact]
        public void J30_FollowsLinksAndTappedNotifications()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            // A channel link opens the channel page straight away.
            screen.Send("open belralio://channel?code=TARAS");
            Assert.Contains("== Channel (ChannelPage)", screen.Text);
            Assert.Contains("@taras", screen.Text);
            // A tapped message notification opens the chat with that id.
            screen.Send("open belralio://notification?ACTION=MessageIncome&CHATID=ch1");
            Assert.Contains("== Taras Melnyk (SignalRChatPage)", screen.Wait("SignalRChatPage"));
            // With that chat's page on top, a send link fills the entry instead of sending.
            screen.Send("open belralio://sendmessage?content=On%20my%20way&chatId=ch1");
            Assert.Contains("entry: \"On my way\"", screen.Wait("On my way"));
            // Pushes a ChatPage on the same model on top, so the next send link is shown as an
            // alert with Send and Cancel.
            screen.Invoke(() => screen.Page().Navigation.PushAsync(new View.ChatPage(screen.Model<ChatViewModel>())));
            screen.Send("open belralio://sendmessage?content=Count%20me%20in&chatId=ch1");
            Assert.Contains("-- alert: Message\n  Count me in\n  [Send] [Cancel]", screen.Wait("[Send] [Cancel]"));
            screen.Send("Cancel");
            // Cancel sends nothing, so no message with that text is stored.
            Assert.DoesNotContain(phone.Data<Events.Message>("chatMessages"), m => m.Content == "Count me in");
            screen.Send("back");
            screen.Send("open belralio://channel?code=SPORTS");
            Assert.Contains("== Channel (ChannelPage)", screen.Wait("ChannelPage"));
            // A hub notification opens the hub with that id.
            screen.Send("open belralio://notification?ACTION=HubIncome&HUBID=h2");
            Assert.Contains("Road works on Shevchenko street", screen.Wait("Road works"));
            // After the URL change the same chat notification must end on the error page.
            Common.CoreStandard.Helpers.Settings.Url = "http://127.0.0.1:9/";
            screen.Send("open belralio://notification?ACTION=MessageIncome&CHATID=ch1");
            Assert.Contains("Unable to connect to the server", screen.Wait("ExceptionPage"));
        }
    }
}

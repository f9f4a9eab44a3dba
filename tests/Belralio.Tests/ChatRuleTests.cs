/*
 * Checks chat behaviour end to end. Each test builds a Phone, seeds its server store through Kit's
 * Data and starts the app on the console screen. It then drives the app by tapping, typing and
 * sending commands, while phone.Call plays another user's server calls. Results are read back from
 * the page's view model, the screen text and MessagingCenter payloads. Waits poll every 100 ms up
 * to fifty times, about five seconds, because pushes arrive after the screen settles.
 */
using System;
using System.Linq;
using System.Threading;
using Belralio.ViewModel;
using Server;
using Xunit;

namespace Belralio.Tests
{
    public class ChatRuleTests
    {
        /// <summary>
        /// Seeded before Start, so the first chat list the app loads already holds the Weather bot
        /// dialog.
        /// </summary>
        static void AddBotDialog(Phone phone) =>
            phone.Data<Events.Chat>("chats").Add(new Events.Chat { Id = "b1", IsDialog = true, Initiator = "OLENA", Members = { "OLENA", "WEATHER" }, Time = DateTime.UtcNow });

        /// <summary>
        /// Polls up to fifty times at 100 ms until the hub lists a subscriber for "1". On timeout
        /// it returns quietly, leaving a later assertion to fail.
        /// </summary>
        static void Subscribed(Phone phone)
        {
            for (var i = 0; i < 50 && !phone.Server.Hub.Subscribers("1").Any(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Kit's N turns both labels into the element numbers the console screen lists, so this
        /// types into the entry and taps the send image.
        /// </summary>
        static void Say(Xamarin.Forms.Platform.Android.ConsoleScreen screen, string text)
        {
            screen.Type("entry: ", text);
            screen.Tap("[send.png]");
        }

        [Fact]
        public void EachMessageIsShownOnceWhetherPushedAnsweredOrReadAgain()
        {
            using var phone = new Phone();
            AddBotDialog(phone);
            var screen = phone.Start();
            Subscribed(phone);
            // Open's result is kept so that, below, re-opening the chat can be checked to reuse
            // the same view model.
            var chat = screen.Open("Taras Melnyk", "See you at the clean-up.");
            Say(screen, "Who brings the rakes?");
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "I do.", CHANNELCODE = "TARAS", CHATID = "ch1" });
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "Meeting moved to 11:00.", CHANNELCODE = "TARAS", CHATID = "ch2" });
            screen.Wait("I do.");
            screen.Send("back");
            // Leaving and re-opening reloads the chat, which must not add again what was already
            // pushed or sent.
            screen.Open("Taras Melnyk", "I do.");
            Assert.Same(chat, screen.Model<ChatViewModel>());
            // The last three elements are the seeded cm7 (compared by Id), the sent text and the
            // pushed reply, each once.
            Assert.Equal(new[] { "cm7", "Who brings the rakes?", "I do." }, chat.Elements.TakeLast(3).Select(m => m.Id == "cm7" ? m.Id : m.Description));
            // A message shown twice would make the count of distinct ids smaller than the count of
            // elements.
            Assert.Equal(chat.Elements.Count, chat.Elements.Select(m => m.Id).Distinct().Count());
            // The ch2 message belongs to another chat and must not appear in this one.
            Assert.DoesNotContain(chat.Elements, m => m.Description == "Meeting moved to 11:00.");

            screen.Send("back");
            var bot = screen.Open("Weather bot", "[command.png]");
            Say(screen, "/help");
            screen.Wait("I answer /help");
            // The pause and the empty Send give a late duplicate answer time to land before the
            // elements are compared.
            Thread.Sleep(300);
            screen.Send(null);
            Assert.Equal(new[] { "/help", "I answer /help, /forecast, /days, /station." }, bot.Elements.Select(m => m.Description));
        }

        [Fact]
        public void BotCommandsOfOneRowShareALineOfTheCommandKeyboard()
        {
            using var phone = new Phone();
            AddBotDialog(phone);
            // The days command is moved to row 1, column 2 in the server's bot data before Start,
            // so the app reads that position.
            var days = phone.Data<Events.Bot>("bots").Single().Commands.Single(c => c.Code == "days");
            (days.Row, days.Column) = (1, 2);
            var screen = phone.Start();
            screen.Open("Weather bot", "[command.png]");
            screen.Tap("[command.png]");
            screen.Wait("[Days ahead]");
            var rows = ((Xamarin.Forms.StackLayout)screen.Page().FindByName("CommandButtonsStack")).Children.Cast<Xamarin.Forms.Grid>();
            Assert.Equal(new[] { "What I can do | Days ahead", "Forecast", "Forecast Kyiv", "Forecast Lviv" },
                rows.Select(row => string.Join(" | ", row.Children.Select(b => ((Xamarin.Forms.Button)b).Text))));
            screen.Tap("[Days ahead]");
            Assert.Contains("For how many days (1-7)?", screen.Wait("For how many days"));
        }

        [Fact]
        public void APushArrivesOnceAfterSigningOutAndInAgain()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            Subscribed(phone);
            Thread.Sleep(2000); // the app sets up a sign-in at most once in two seconds
            screen.Send("menu");
            screen.Tap("Exit");
            screen.Send("Sign out");
            // The Login entry is the element right after the line labelled Login, hence the + 1;
            // the same goes for Password.
            screen.Send($"type {screen.N("Login") + 1} OLENA");
            screen.Send($"type {screen.N("Password") + 1} olena1");
            screen.Tap("[Sign in]");
            // Waits until a subscriber carries the new ticket, so the push goes to the fresh
            // sign-in.
            for (var i = 0; i < 50 && !phone.Server.Hub.Subscribers("1").Any(c => c.Ticket == Common.CoreStandard.Helpers.Settings.Ticket); i++)
                Thread.Sleep(100);
            var received = 0;
            // Subscribing only now means that payloads from before the second sign-in are not
            // counted; only payloads with this text add one.
            Xamarin.Forms.MessagingCenter.Subscribe<Common.CoreStandard.ApplicationBase, Common.CoreStandard.Interfaces.NotificationPayload>(this, "IncomingPayloadReceived",
                (_, payload) => received += payload.Message?.Contains("The van is here.") == true ? 1 : 0);
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "The van is here.", CHANNELCODE = "TARAS", CHATID = "ch1" });
            for (var i = 0; i < 50 && received == 0; i++)
                Thread.Sleep(100);
            // The extra 300 ms lets a second delivery of the same push arrive before the count
            // must still be 1.
            Thread.Sleep(300);
            Assert.Equal(1, received);
        }

        [Fact]
        public void TodaysMessagesShowTheTimeAndOlderOnesTheDateToo()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Open("Taras Melnyk", "See you at the clean-up.");
            Say(screen, "On my way");
            var lines = screen.Text.Split('\n');
            // after(text) is the line following the first line holding the text, where the screen
            // prints that message's time.
            string after(string text) => lines[Array.FindIndex(lines, l => l.Contains(text)) + 1];
            // The seeded message is from 2025, so its line must carry the date with the year.
            Assert.Contains("2025", after("See you at the clean-up."));
            // A message sent today shows only its element number and h:mm, with AM or PM where the
            // culture uses them.
            Assert.Matches(@"^\s+\d+\. \d{1,2}:\d\d(\s[AP]M)?$", after("On my way"));
            screen.Send("back");
            lines = screen.Wait("On my way").Split('\n');
            // In the chat list, the second line after a chat's name holds the time of its last
            // message.
            Assert.Matches(@"\d{1,2}:\d\d", lines[Array.FindIndex(lines, l => l.Contains("Taras Melnyk")) + 2]);
            Assert.Contains("2025", lines[Array.FindIndex(lines, l => l.Contains("Clean-up team")) + 2]);
        }
    }
}

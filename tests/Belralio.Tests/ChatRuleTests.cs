using System;
using System.Linq;
using System.Threading;
using Belralio.ViewModel;
using Server;
using Xamarin.Forms;
using Xunit;

namespace Belralio.Tests
{
    public class ChatRuleTests
    {
        static void AddBotDialog(Phone phone) =>
            phone.Data<Events.Chat>("chats").Add(new Events.Chat { Id = "b1", IsDialog = true, Initiator = "OLENA", Members = { "OLENA", "WEATHER" }, Time = DateTime.UtcNow });

        static void Subscribed(Phone phone)
        {
            for (var i = 0; i < 50 && !phone.Server.Hub.Subscribers("1").Any(); i++)
                Thread.Sleep(100);
        }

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
            var chat = screen.Open("Taras Melnyk", "See you at the clean-up.");
            Say(screen, "Who brings the rakes?");
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "I do.", CHANNELCODE = "TARAS", CHATID = "ch1" });
            phone.Call("TARAS", "MESSANGER.MESSAGE.SR.ADD", new { CONTENT = "Meeting moved to 11:00.", CHANNELCODE = "TARAS", CHATID = "ch2" });
            screen.Wait("I do.");
            screen.Send("back");
            screen.Open("Taras Melnyk", "I do.");
            Assert.Same(chat, screen.Model<ChatViewModel>());
            Assert.Equal(new[] { "cm7", "Who brings the rakes?", "I do." }, chat.Elements.TakeLast(3).Select(m => m.Id == "cm7" ? m.Id : m.Description));
            Assert.Equal(chat.Elements.Count, chat.Elements.Select(m => m.Id).Distinct().Count());
            Assert.DoesNotContain(chat.Elements, m => m.Description == "Meeting moved to 11:00.");

            screen.Send("back");
            var bot = screen.Open("Weather bot", "[command.png]");
            Say(screen, "/help");
            screen.Wait("I answer /help");
            Thread.Sleep(300);
            screen.Send(null);
            Assert.Equal(new[] { "/help", "I answer /help, /forecast, /days, /station." }, bot.Elements.Select(m => m.Description));
        }

        [Fact]
        public void ABotAsksForTheKindOfAnswerItNeedsUntilItGetsIt()
        {
            using var phone = new Phone();
            AddBotDialog(phone);
            var screen = phone.Start();
            var bot = screen.Open("Weather bot", "[command.png]");
            Say(screen, "/days");
            Assert.Equal((Keyboard.Numeric, "I"), (bot.Keyboard, phone.Server.Store.Section<System.Collections.Generic.Dictionary<string, Events.BotState>>("botStates")["b1"].Last["MESSAGETYPE"]));
            Say(screen, "soon");
            Assert.Contains("That is not a number. For how many days (1-7)?", screen.Wait("That is not a number"));
            Assert.Equal(Keyboard.Numeric, bot.Keyboard);
            Say(screen, "3");
            Assert.Contains("The next 3 days stay dry and warm.", screen.Wait("The next 3 days"));
            Assert.Equal(Keyboard.Default, bot.Keyboard);
            Say(screen, "/tides");
            Assert.Contains("I do not know /tides. Send /help to see what I can do.", screen.Wait("I do not know"));

            Say(screen, "/station");
            Assert.True(bot.IsBarcodeButtonVisible);
            screen.Send("back");
            var model = Repository.ChatRepository.GetChats("OLENA").Result.Chats.Single(c => c.Id == "b1");
            ChatViewModel again = null;
            screen.Invoke(() => again = new ChatViewModel(model));
            Assert.False(again.IsBarcodeButtonVisible);
            screen.Invoke(again.RefreshCommandState);
            screen.Send(null);
            Assert.True(again.IsBarcodeButtonVisible && again.IsCommandButtonVisible);
            Assert.Same(bot, screen.Open("Weather bot", "[command.png]"));
            Say(screen, "B-1042");
            Assert.Contains("Station B-1042 is registered.", screen.Wait("Station B-1042"));
            Assert.False(bot.IsBarcodeButtonVisible);
        }

        [Fact]
        public void MembersChangeOnlyAsTheChatKindAllows()
        {
            using var phone = new Phone();
            var screen = phone.Start("TARAS", "taras1");
            screen.Tap("tab: Chats");
            screen.Wait("Clean-up team");
            screen.Tap("(menu Delete)", "Clean-up team");
            screen.Send("Yes");
            Assert.Contains("Only the creator deletes a group; you can leave it.", screen.Text);
            screen.Send("ok");
            Assert.NotNull(phone.Chat("ch2"));
            Assert.Contains("Clean-up team", screen.Text);

            screen.Open("Clean-up team", "park gate");
            screen.Send("tool Settings");
            screen.Tap("[Add members]");
            screen.Type("(Search channels)", "city");
            Assert.DoesNotContain("City desk", screen.Text);
            screen.Type("entry: \"city\"", "wea");
            screen.Wait("Weather bot");
            screen.Tap("Weather bot");
            screen.Send("tool Done");
            screen.Send("tool Done");
            Assert.Equal(("OLENA TARAS WEATHER", "OLENA WEATHER"), (string.Join(" ", phone.Chat("ch2").Members), string.Join(" ", phone.Chat("ch2").Notify)));

            screen.Send("back");
            screen.Tap("(menu Delete)", "Olena Kovalenko");
            screen.Send("Yes");
            Assert.Null(phone.Chat("ch1"));
            Assert.Empty(phone.Data<Events.Message>("chatMessages").Where(m => m.ChatId == "ch1"));
        }

        [Fact]
        public void TodaysMessagesShowTheTimeAndOlderOnesTheDateToo()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Open("Taras Melnyk", "See you at the clean-up.");
            Say(screen, "On my way");
            var lines = screen.Text.Split('\n');
            string after(string text) => lines[Array.FindIndex(lines, l => l.Contains(text)) + 1];
            Assert.Contains("2025", after("See you at the clean-up."));
            Assert.Matches(@"^\s+\d+\. \d{1,2}:\d\d(\s[AP]M)?$", after("On my way"));
            screen.Send("back");
            lines = screen.Wait("On my way").Split('\n');
            Assert.Matches(@"\d{1,2}:\d\d", lines[Array.FindIndex(lines, l => l.Contains("Taras Melnyk")) + 2]);
            Assert.Contains("2025", lines[Array.FindIndex(lines, l => l.Contains("Clean-up team")) + 2]);
        }
    }
}

/*
 * Checks that the main menu opens this app's warehouse processes and the feed, chats and profile
 * pages, on a phone and on a tablet. Open clears any alert, opens the menu and taps the entry's
 * row. Answered is called before each step that taps, because alerts shown by these pages block
 * the screen. The tablet test sets the IDIOM variable before the Phone exists and clears it
 * afterwards.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SmartManager.Tests
{
    /// <summary>Job 31: SmartManager's menu entries that open the warehouse processes (WmsStandard) and Belralio's feed, chats and profile.</summary>
    public class ModulesTests
    {
        static ConsoleScreen Open(ConsoleScreen screen, string entry)
        {
            // Alerts are answered first, since "menu" sent while an alert is open would not reach
            // the page.
            Answered(screen).Send("menu");
            screen.Wait("(MenuPage)").Send($"row 1 {screen.RowOf(entry)}");
            return screen;
        }

        [Fact]
        public void Job31_TheMenuOpensTheWarehouseProcessesAndBelralioWhoseHubsChatsAndFollowersOpen()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            Assert.Contains("== Goods receipt (ProcessPage) [menu] ==", Open(screen, "Goods receipt").Text);
            Assert.Contains("Number R-0012 / Date 12.03.2025 / Supplier Dnipro Foods", screen.Wait("R-0012").Text);

            Assert.Contains("== Feed (HubFeedPage) [menu] ==", Open(screen, "Feed").Text);
            Assert.Contains("The city park reopens after repairs.", Answered(screen.Wait("City news")).Text);
            screen.Tap("The city park reopens after repairs.");
            Assert.Contains("(HubPage)", screen.Wait("(HubPage)").Text);
            Answered(Open(screen, "Chats").Wait("Clean-up team")).Tap("Clean-up team");
            Assert.Contains("We meet at the park gate at 10:00.", screen.Wait("(SignalRChatPage)").Wait("park gate").Text);
            Answered(Open(screen, "Profile").Wait("FOLLOWERS")).Tap("FOLLOWERS");
            Assert.Contains("Taras Melnyk", screen.Wait("(ChannelListPage)").Wait("Taras Melnyk").Text);
        }

        static ConsoleScreen Answered(ConsoleScreen screen)
        {
            // Sends OK for as long as an alert shows, so several alerts in a row are all
            // dismissed. It loops for good if one keeps coming back.
            while (screen.Text.Contains("-- alert:"))
                screen.Send("OK");
            return screen;
        }

        [Fact]
        public void Job31_OnATabletTheBelralioEntriesAndTheirChatsOpenBesideTheMenuAndOnlyThisAppsProcessTypesAreListed()
        {
            // IDIOM is set before the Phone is built and the app started, and cleared in finally
            // so later tests run as a phone.
            Environment.SetEnvironmentVariable("IDIOM", "Tablet");
            try
            {
                using var phone = new Phone();
                var screen = phone.SignIn();
                // The process type Shipping must not be listed, as it does not belong to this app.
                Assert.DoesNotContain("Shipping", screen.Text);
                Assert.IsType<SmartManager.View.TabletMainPage>(((Xamarin.Forms.NavigationPage)screen.App.MainPage).CurrentPage);
                screen.Send($"row 1 {screen.RowOf("Chats")}");
                Answered(screen.Wait("(ChatsPage)").Wait("Clean-up team")).Tap("Clean-up team");
                Assert.Contains("(SignalRChatPage)", screen.Wait("(SignalRChatPage)").Text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IDIOM", null);
            }
        }
    }
}

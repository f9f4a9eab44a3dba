// Drives Belralio on the console screen: signs in through the app's pages (its tips taken as seen) and finds elements by their text.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Belralio.Droid;
using Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

static class Kit
{
    public static ConsoleScreen SignIn(this Phone phone, string login = "OLENA", string password = "olena1")
    {
        // A phone runs one app: what the apps of earlier tests subscribed to goes.
        var clear = typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        clear.Invoke(clear.IsStatic ? null : MessagingCenter.Instance, null);
        Common.CoreStandard.Helpers.Settings.ShowedTips = new HashSet<string> { "HubFeedPage", "profilepage", "HubListsPage", "HubListFeedPage", "ChatsPage" };
        var screen = phone.Launch(typeof(MainActivity).Assembly);
        screen.Tap("[SIGN IN]");
        screen.Send($"type {screen.N("Login") + 1} {login}");
        screen.Send($"type {screen.N("Password") + 1} {password}");
        screen.Tap("[Sign in]");
        return screen;
    }

    /// <summary>The number of the first element after the element `after` whose line holds the text.</summary>
    public static int N(this ConsoleScreen screen, string text, int after = 0) =>
        Regex.Matches(screen.Text, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline).Select(m => (N: int.Parse(m.Groups[1].Value), Text: m.Groups[2].Value))
            .FirstOrDefault(e => e.N > after && e.Text.Contains(text)).N is var n and > 0 ? n : throw new Xunit.Sdk.XunitException($"no \"{text}\" on\n{screen.Text}");

    public static string Tap(this ConsoleScreen screen, string text, string after = null) => screen.Send("tap " + screen.N(text, after == null ? 0 : screen.N(after)));

    /// <summary>The screen once it shows the text, or no longer shows it (what the app does in a task it does not await comes after the screen settles).</summary>
    public static string Wait(this ConsoleScreen screen, string text, bool shown = true)
    {
        for (var i = 0; i < 50 && screen.Text.Contains(text) != shown; i++)
        {
            System.Threading.Thread.Sleep(100);
            screen.Send(null);
        }
        return screen.Text;
    }

    public static string Type(this ConsoleScreen screen, string entry, string text) => screen.Send($"type {screen.N(entry)} {text}");

    /// <summary>The page on the screen: the top modal or the main page, through flyouts, navigation and tabs.</summary>
    public static Page Page(this ConsoleScreen screen)
    {
        Page page = screen.App.NavigationProxy.ModalStack.LastOrDefault() ?? screen.App.MainPage;
        while (page is FlyoutPage || page is IPageContainer<Page> { CurrentPage: not null })
            page = page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail) : ((IPageContainer<Page>)page).CurrentPage;
        return page;
    }

    public static T Model<T>(this ConsoleScreen screen) => (T)screen.Page().BindingContext;

    public static List<T> Data<T>(this Phone phone, string section) where T : new()
    {
        lock (phone.Server.Store)
            return phone.Server.Store.Section<List<T>>(section);
    }

    public static Events.Channel Channel(this Phone phone, string code) => phone.Data<Events.Channel>("channels").Single(c => c.Code == code);
}

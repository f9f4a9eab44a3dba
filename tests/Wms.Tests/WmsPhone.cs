using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using WmsStandard.View;
using Xamarin.Forms;
using Xunit;
using Data = Server.Wms.Data;

namespace Wms.Tests
{
    /// <summary>A phone running WmsStandard, signed in as OLENA on the in-process server; screen elements are found by their text.</summary>
    public sealed class WmsPhone : IDisposable
    {
        /// <summary>Starts as a new process would: without the last phone's message subscriptions (its pages subscribe on its own
        /// Application) and with navigation unlocked.</summary>
        public WmsPhone(bool signIn = true)
        {
            Start();
            if (signIn)
                SignIn();
        }

        /// <summary>Starts the app (again: as after its process ended).</summary>
        public void Start()
        {
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Common.CoreStandard.Tools.NavigationExtensions.UnLockNavigation(null);
            Screen = Phone.Launch(typeof(WmsStandard.Droid.MainActivity).Assembly);
        }

        public Phone Phone { get; } = new();

        public Xamarin.Forms.Platform.Android.ConsoleScreen Screen { get; private set; }

        public string Text => Screen.Text;

        /// <summary>Signs in as OLENA and waits for the process page (a busy machine may answer later than the screen settles).</summary>
        public void SignIn()
        {
            Send("type 4 OLENA");
            Send("type 6 olena1");
            Send("tap 8");
            Until(t => t.Contains("(ProcessPage)"));
        }

        /// <summary>Carries out the command and returns the screen once it has not changed for a tenth of a second (work the app hands to
        /// the thread pool may end after the screen settles).</summary>
        public string Send(string command)
        {
            for (string text = Screen.Send(command), last = null; text != last; text = Screen.Send(null))
            {
                last = text;
                Thread.Sleep(100);
            }
            return Text;
        }

        /// <summary>The number of the first element whose line holds the text.</summary>
        public int N(string text)
        {
            var match = Regex.Match(Text, @"^\s*(\d+)\. .*" + Regex.Escape(text), RegexOptions.Multiline);
            Assert.True(match.Success, $"no \"{text}\" on\n{Text}");
            return int.Parse(match.Groups[1].Value);
        }

        public string Tap(string text, int offset = 0) => Send($"tap {N(text) + offset}");

        /// <summary>The screen once the condition holds (work the app hands to the thread pool may end after the screen settles).</summary>
        public string Until(Func<string, bool> done)
        {
            for (var i = 0; i < 50 && !done(Text); i++)
            {
                Thread.Sleep(100);
                Send(null);
            }
            return Text;
        }

        /// <summary>The row's "more" button (right of its description), then the action; the app keeps navigation locked for half a second after.</summary>
        public string More(string text, string action)
        {
            Tap(text, 1);
            Send(action);
            Thread.Sleep(600);
            return Send(null);
        }

        /// <summary>The row's check circle (left of its strip).</summary>
        public string Check(string text) => Tap(text, -3);

        /// <summary>Opens the flyout and taps its entry, the last row of that text (the first may be its group); the menu ignores taps
        /// within half a second of the last.</summary>
        public string Menu(string entry)
        {
            Thread.Sleep(600);
            Send("menu");
            var before = Text.Substring(0, Regex.Matches(Text, @"\d+\. " + Regex.Escape(entry) + "$", RegexOptions.Multiline).Last().Index);
            return Send($"row {N("list")} {Regex.Matches(before, @"row (\d+):").Last().Groups[1].Value}");
        }

        /// <summary>The last page shown in the detail's navigation (a tab page's current tab).</summary>
        public T Page<T>() where T : Page
        {
            T page = null;
            Screen.Invoke(() =>
            {
                var current = ((NavigationPage)((FlyoutPage)Screen.App.MainPage).Detail).CurrentPage;
                page = current as T ?? (current as TabbedPage)?.CurrentPage as T;
            });
            return page;
        }

        /// <summary>The page shown, held weakly (made here, so no frame of the test keeps it).</summary>
        public WeakReference Weak<T>() where T : Page => new(Page<T>());

        /// <summary>Whether the page is gone once the collector has run (the app may still be ending its work with it).</summary>
        public bool Collected(WeakReference page)
        {
            Until(_ => { GC.Collect(); GC.WaitForPendingFinalizers(); return !page.IsAlive; });
            return !page.IsAlive;
        }

        public TResult Store<TResult>(Func<Data, TResult> read)
        {
            lock (Phone.Server.Store)
                return read(Phone.Server.Store.Section<Data>("wms"));
        }

        public JsonObject Doc(string number) => Store(d => d.Documents.FirstOrDefault(r => Server.Wms.Str(r["CONTENT"], "NUMBER") == number));

        public int Calls(string method)
        {
            lock (Phone.Server.Store)
                return Phone.Server.Store.Requests.Count(r => r.Method == method);
        }

        public void Dispose() => Phone.Dispose();
    }
}

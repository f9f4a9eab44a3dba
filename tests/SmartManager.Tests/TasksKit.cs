using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SmartManager.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SmartManager.Tests
{
    /// <summary>Drives SmartManager's screens by the texts they show.</summary>
    static class TasksKit
    {
        /// <summary>Starts the app and signs in; the task list of the Active folder is on screen.</summary>
        public static ConsoleScreen SignIn(this Phone phone, string login = "OLENA", string password = "olena1")
        {
            var screen = phone.StartFresh();
            screen.Send($"type {screen.N("Login") + 1} {login}");
            screen.Send($"type {screen.N("Password") + 1} {password}");
            screen.Send($"tap {screen.N("[Sign in]")}");
            return screen.Wait("(DocsListPage)");
        }

        /// <summary>Starts the app as a new process would: without what the apps of earlier tests left in static fields.</summary>
        public static ConsoleScreen StartFresh(this Phone phone)
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            foreach (var type in new[] { typeof(Helpers.RealmHelper), typeof(Tools.DocumentFilter), typeof(Tools.CaseFilter), typeof(Tools.AnalyticsFilter) })
                type.GetField("_instance", statics).SetValue(null, null);
            typeof(Helpers.Settings).GetField("_currentUser", statics).SetValue(null, null);
            typeof(MessagingCenter).GetMethod("ClearSubscribers", statics).Invoke(null, null);
            Common.CoreStandard.Helpers.Settings.Properties = null;
            Common.CoreStandard.Helpers.Settings.IsPropertiesLoaded = false;
            WmsStandard.App.AvailableTypes = null;
            return phone.Launch(typeof(MainActivity).Assembly);
        }

        /// <summary>The number of the last element (the first after `after`) whose line contains the text.</summary>
        public static int N(this ConsoleScreen screen, string text, string after = null)
        {
            var lines = screen.Text.Split('\n');
            var start = after == null ? 0 : Array.FindIndex(lines, l => l.Contains(after));
            if (start < 0)
                throw new InvalidOperationException($"No \"{after}\" on the screen:\n{screen.Text}");
            var found = lines.Skip(Math.Max(start, 0)).Select(l => Regex.Match(l, @"^\s*(\d+)\. (.*)$")).FirstOrDefault(m => m.Success && m.Groups[2].Value.Contains(text));
            return found != null ? int.Parse(found.Groups[1].Value) : throw new InvalidOperationException($"No \"{text}\" on the screen:\n{screen.Text}");
        }

        public static string Tap(this ConsoleScreen screen, string text, string after = null) => screen.Send($"tap {screen.N(text, after)}");

        public static string Type(this ConsoleScreen screen, string label, string text) => screen.Send($"type {screen.N(label) + 1} {text}");

        /// <summary>The number K (of "row K:") of the row that shows the text.</summary>
        public static int RowOf(this ConsoleScreen screen, string text)
        {
            var lines = screen.Wait(text).Text.Split('\n');
            var at = Array.FindIndex(lines, l => l.Contains(text));
            return at < 0 ? throw new InvalidOperationException($"No \"{text}\" on the screen:\n{screen.Text}")
                : int.Parse(lines.Take(at).Last(l => l.TrimStart().StartsWith("row ")).Trim().Split(' ', ':')[1]);
        }

        /// <summary>The number of the first element with the text in the row that shows the name.</summary>
        public static int InRow(this ConsoleScreen screen, string name, string text) => screen.N(text, $"row {screen.RowOf(name)}:");

        /// <summary>Taps the row of the list that shows the text, once the list is no longer updating (as a user waits).</summary>
        public static ConsoleScreen Open(this ConsoleScreen screen, string text)
        {
            screen.Wait("(busy)", false).Send($"row {screen.N("list")} {screen.RowOf(text)}");
            return screen;
        }

        /// <summary>Waits until the screen shows the text, or no longer shows it (up to ten seconds).</summary>
        public static ConsoleScreen Wait(this ConsoleScreen screen, string text, bool shown = true) => screen.Wait(t => t.Contains(text) == shown);

        /// <summary>Waits until the screen's text meets the condition (up to ten seconds).</summary>
        public static ConsoleScreen Wait(this ConsoleScreen screen, Func<string, bool> done)
        {
            for (var i = 0; i < 100 && !done(screen.Send(null)) && !done(screen.Send("show")); i++)
                System.Threading.Thread.Sleep(100);
            return screen;
        }

        /// <summary>Waits (up to ten seconds) until the condition holds, as the app's work may go on after the screen settled.</summary>
        public static bool Until(this Phone phone, Func<bool> condition) =>
            System.Threading.SpinWait.SpinUntil(() => { lock (phone.Server.Store) return condition(); }, 10000);

        /// <summary>Gives the phone the user's key file from the test centre (password key1) as the key to sign with.</summary>
        public static void GiveKey(this Phone phone, string login = "OLENA")
        {
            using var client = new System.Net.Http.HttpClient();
            var key = client.GetByteArrayAsync($"{phone.Server.BaseUrl}/standin/keyfile?user={login}&password=key1").Result;
            EUSignStandardCommon.SignatureManager.SavePrivateKey("my.key", key, null, Common.CoreStandard.Helpers.Settings.StorageUserId, Common.CoreStandard.Helpers.Settings.ServerId).Wait();
            EUSignStandardCommon.Helpers.EUSettings.PrivateKeyName = "my.key";
        }

        public static JsonObject Task(this Phone phone, int id) => phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smTasks")
            .FirstOrDefault(t => (int)t["ID"] == id);
    }
}

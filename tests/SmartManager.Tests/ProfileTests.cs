/*
 * Covers the profile jobs: acting on delegated rights, delegating them, settings that survive a
 * restart, a task pushed by another user, and the tablet layout. Settings_ opens the settings page
 * from the menu. ActingUser reads from the server store which user the app's ticket acts for. Call
 * posts straight to the server as a separate client with its own ticket, to act as another user.
 * StartFresh restarts the app on the same Home, so the checks after it show what was kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Common.CoreStandard.Helpers;
using Xamarin.Forms.Platform.Android;
using Xunit;
using SmSettings = SmartManager.Helpers.Settings;

namespace SmartManager.Tests
{
    /// <summary>Jobs 27-30 and the tablet: delegation, settings, a pushed task, the tablet's main page.</summary>
    public class ProfileTests
    {
        static ConsoleScreen Settings_(ConsoleScreen screen, string signOut = "Sign out")
        {
            screen.Send("menu");
            // The screen waits for the sign-out label, which follows the language, so after the
            // restart the caller passes the translated label.
            screen.Tap("(tap)");
            return screen.Wait(signOut);
        }

        static string ActingUser(Phone phone)
        {
            // This is read under the store's lock. It returns null when the ticket has no session.
            lock (phone.Server.Store)
                return phone.Server.Store.SessionOf(Settings.Ticket)?.User.Id;
        }

        /// <summary>Calls a server method as another user would from their own phone.</summary>
        static JsonNode Call(Phone phone, string method, object parameters, string ticket = null)
        {
            using var http = new HttpClient();
            // Each call posts a JSON body with method, params and ticket to BaseUrl. @params is
            // needed because params is a C# keyword, and .Result blocks until the reply arrives.
            var reply = http.PostAsJsonAsync(phone.Server.BaseUrl, new { method, @params = parameters, ticket }).Result;
            return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Using_the_rights_of_someone_who_delegated_them_acts_as_them_until_I_switch_back()
        {
            using var phone = new Phone();
            var screen = Settings_(phone.SignIn());
            screen.Tap("Use rights");
            screen.Wait("(ChooseUserPage)");
            // The chooser lists only users who delegated rights to the signed-in user, so user 3
            // is absent.
            Assert.DoesNotContain("Maria Shevchuk", screen.Text);

            screen.Open("Taras Melnyk");
            Assert.Contains("Use rights\n    14. Taras Melnyk", screen.Wait("Sign out").Text);
            Assert.Equal("2", ActingUser(phone));

            // After the restart the session still acts as user 2. Until polls for that, since the
            // app may reattach the session after its first page.
            screen = phone.StartFresh().Wait("(DocsListPage)");
            Assert.True(phone.Until(() => phone.Server.Store.SessionOf(Settings.Ticket)?.User.Id == "2"));
            screen.Send("menu");
            // Taras's folder counts come from a request that the start does not wait for.
            const string counts = @"Taras Melnyk\n  row 1:\n.*All inbox\n  row 2:\n.*Active\n.*\. 2\n";
            Assert.Matches(counts, screen.Wait(t => Regex.IsMatch(t, counts)).Text);

            screen.Tap("(tap)");
            screen.Wait("Sign out").Tap("Use rights");
            screen.Open("Olena Kovalenko");
            Assert.Equal("1", ActingUser(phone));
            // Switching back to the user's own name restores user 1 both on the server session and
            // in the app's CurrentUser.
            Assert.Equal("1", SmSettings.CurrentUser.Id);
        }

        [Fact]
        public void Nobody_has_delegated_to_a_user_so_there_is_no_one_to_act_for()
        {
            using var phone = new Phone();
            var screen = Settings_(phone.SignIn("TARAS", "taras1"));
            screen.Tap("Use rights");
            // User 2 has received no delegation, so the page only shows a notice and the acting
            // user stays 2.
            Assert.Contains("No one has delegated rights to you yet", screen.Text);
            screen.Send("ok");
            Assert.Equal("2", ActingUser(phone));
        }

        [Fact]
        public void Delegating_my_rights_needs_another_user_and_stores_the_delegation_from_the_chosen_day()
        {
            using var phone = new Phone();
            var screen = Settings_(phone.SignIn());
            screen.Tap("Delegate rights");
            // Done with no user chosen is refused with a toast. Choosing oneself next reaches the
            // server and fails with an error toast.
            screen.Send("tool Done");
            Assert.Contains("[toast] Specify the user", phone.Output.ToString());

            screen.Send($"tap {screen.N("User") - 1}");
            screen.Open("Olena Kovalenko");
            screen.Send("tool Done");
            Assert.Contains("[toast] Error while delegating rights", phone.Output.ToString());

            screen.Send($"tap {screen.N("User") - 1}");
            screen.Open("Maria Shevchuk");
            screen.Send($"tap {screen.N("Date from") - 1}");
            // The start date is set three days ahead through the date dialog. No end date is
            // chosen, and the stored DATETO is the date of DateTime.MaxValue.
            var day = DateTime.Today.AddDays(3);
            screen.Send($"type {screen.N("date:")} {day:yyyy-MM-dd}");
            screen.Tap("[OK]");
            screen.Send("tool Done");

            Assert.Contains("(SettingsPage)", screen.Text);
            var delegation = phone.Server.Store.Section<List<JsonObject>>("smDelegations").Last();
            Assert.Equal(("1", "3"), ((string)delegation["FROM"], (string)delegation["TO"]));
            Assert.Equal(day, DateTime.Parse((string)delegation["DATEFROM"]));
            Assert.Equal(DateTime.MaxValue.Date, DateTime.Parse((string)delegation["DATETO"]).Date);
        }

        [Fact]
        public void Language_view_signature_centre_and_offline_settings_stay_after_a_restart_and_signing_out_wipes_the_local_copy()
        {
            using var phone = new Phone();
            var screen = Settings_(phone.SignIn());
            screen.Send($"pick {screen.N("Choose a language")} Ukrainian");
            Assert.Contains("The change takes effect after the application restarts", screen.Text);
            // Answering No keeps the app running. The language choice still takes effect on the
            // restart below.
            screen.Send("No");
            screen.Send($"pick {screen.N("Choose a template")} Compact");
            screen.Send($"pick {screen.N("Choose a certification center")} Qualified CA");
            screen.Send($"pick {screen.N("Signature type:")} Mobile ID");
            screen.Send($"toggle {screen.N("switch", "Offline mode")}");
            screen.Send("tool Done");

            // After the restart the whole page is in Ukrainian, so the sign-out label passed in is
            // the translated one.
            screen = Settings_(phone.StartFresh().Wait("(DocsListPage)"), "Вийти");
            Assert.Contains("== Налаштування (SettingsPage) ==", screen.Text);
            Assert.Contains("Оберіть мову: Українська", screen.Text);
            Assert.Contains("Оберіть шаблон: Компактний", screen.Text);
            Assert.Matches(@"Автономний режим\n\s+\d+\. switch: on", screen.Text);
            Assert.Contains("Тип підпису: Mobile ID", screen.Text);
            Assert.Equal("Qualified CA", EUSignStandardCommon.Helpers.EUSettings.CertificationCenter?.Names[0]);
            Assert.Equal("uk", Settings.Culture);

            // Counts the local Realm's folders on the main thread through Invoke. -1 remains if
            // the delegate never ran.
            int Stored() { var n = -1; screen.Invoke(() => n = Helpers.RealmHelper.GetInstance().All<Model.Folder>().Count()); return n; }
            Assert.True(Stored() > 0);
            screen.Tap("Вийти");
            screen.Send("ok");
            Assert.Equal(0, Stored());
            Assert.Contains("(LoginPage)", screen.Text);
        }

        [Fact]
        public void A_task_someone_assigns_to_me_is_pushed_and_opens_from_the_alert()
        {
            using var phone = new Phone();
            var screen = phone.SignInAnew();
            // The push is sent only once the hub lists a subscriber for user 1 and this app. A
            // task added earlier could be announced before the app listens.
            Assert.True(phone.Until(() => phone.Server.Hub.Subscribers("1", "SMARTMANAGER").Any()));

            var ticket = (string)Call(phone, "AUTH.LOGIN", new { LOGIN = "TARAS", PASSWORD = "taras1", APPID = "SMARTMANAGER" })["TICKET"];
            // User 2's own ticket is used, so the alert names that user as the one who assigned
            // the task.
            Call(phone, "SM.ADDTASK", new { OBJECT = new { }, PARAMETERS = new { USERID = "1", NAME = "Check the invoices", DATE = "2026-12-30T00:00:00", TEXT = "All of December" } }, ticket);

            Assert.Contains("Taras Melnyk assigned you a task: Check the invoices\n  [Show] [Cancel]", screen.Wait("[Show]").Text);
            screen.Send("Show");
            Assert.Contains("(EditTaskPage)", screen.Wait("All of December").Text);
            Assert.Contains("\"Check the invoices\"", screen.Text);
        }

        [Fact]
        public void A_tablet_shows_the_menu_beside_the_page_it_opens()
        {
            using var phone = new Phone();
            // IDIOM is set after the Phone is built but before sign-in starts the app, and it is
            // cleared in finally.
            Environment.SetEnvironmentVariable("IDIOM", "Tablet");
            try
            {
                var screen = phone.SignIn().Wait("Update the price list");
                Assert.Matches(@"== Active \(DocsListPage\) \[menu\] ==\n(.*\n)*.*All inbox\n(.*\n)*.*Update the price list", screen.Text);
                screen.Send($"row 1 {screen.RowOf("Analytics")}");
                screen.Send($"pull {screen.N("list", "(Search...)")}");
                screen.Send($"row {screen.N("list", "(Search...)")} 1");
                Assert.Contains("chart: My tasks by status", screen.Wait("chart:").Text);
                Assert.Contains("Olena Kovalenko", screen.Text);
                Assert.Contains("Analytics", screen.Text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("IDIOM", null);
            }
        }
    }
}

/*
 * Drives the signed-in app on its console screen against the in-process server: choosing users for
 * a task, the attachment viewers, reporting unhandled exceptions, receiving a push, and signing
 * out. Each test makes its own Phone and disposes it at the end. Most tests start with SignIn,
 * which leaves the task list on screen. Results are read from the screen text, from Settings or
 * from the server's store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Xamarin.Forms;
using Xunit;
using Picker = Plugin.CustomFilePicker.CrossFilePicker;

namespace SmartManager.Tests
{
    /// <summary>The core's jobs of a signed-in user (C5): choosing users, the viewers, crash reports, pushes, signing out.</summary>
    public class SessionTests
    {
        [Fact]
        public void A_new_task_takes_its_responsible_and_observers_from_the_user_choosers()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("tool New task");

            screen.Tap("Responsible");
            // The chooser's search box is element 1. Typing a fragment narrows the list, so a user
            // who does not match must be gone before row 1 is picked.
            screen.Send("type 1 tar");
            Assert.DoesNotContain("Maria Shevchuk", screen.Text);
            screen.Send($"row {screen.N("list")} 1");
            Assert.Contains("Taras Melnyk", screen.Text);

            screen.Tap("Notify");
            screen.Send($"row {screen.N("list")} 1");
            screen.Send($"row {screen.N("list")} 3");
            // Each picked row shows a check mark. Splitting the text on the mark gives one piece
            // more than there are marks, so two marks give three pieces.
            Assert.Equal(2, screen.Text.Split('✓').Length - 1);
            screen.Send("tool Choose");
            Assert.Contains("(AddTaskPage)", screen.Text);
        }

        [Fact]
        public void An_attached_picture_and_pdf_open_in_their_viewers()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("tool New task");
            foreach (var (name, content) in new[] { ("photo.png", Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==")), ("report.pdf", "%PDF-1.4\n%%EOF\n"u8.ToArray()) })
            {
                // The assignment sets the picker's next result and passes the same path to
                // WriteAllBytes. Each tap of the attach button then picks the file just written.
                File.WriteAllBytes(Picker.PickedPath = Path.Combine(phone.Home, name), content);
                screen.Tap("[attachement.png]");
            }
            // The picker path is static, so it is cleared here to keep later picks from reusing
            // this file.
            Picker.PickedPath = null;

            screen.Open("photo.png");
            screen.Send("View");
            // The image viewer shows a path ending in the file name, hence the pattern. The PDF
            // viewer shows only the name.
            Assert.Matches(@"== photo\.png \(ImageViewerPage\) ==\n1\. \(.*/photo\.png\)", screen.Text);
            screen.Send("back");
            screen.Open("report.pdf");
            screen.Send("View");
            Assert.Contains("== report.pdf (PdfViewerPage) ==\n1. report.pdf", screen.Text);
        }

        [Fact]
        public void An_exception_nothing_caught_is_reported_to_the_server_and_its_reserve_address()
        {
            using var phone = new Phone();
            // The reserve address points at the same server, so its store receives both the main
            // and the reserve report. That is why two matching entries are expected.
            Settings.CrashReportUrl = phone.Server.BaseUrl + "/reserve";
            var screen = phone.Start();

            screen.Post(() => throw new InvalidOperationException("The wheels came off"));
            screen.Send(null);

            var reports = phone.Server.Store.Section<List<JsonObject>>("crashReports").Where(r => (string)r["MESSAGE"] == "The wheels came off").ToList();
            Assert.Equal(2, reports.Count);
            Assert.Contains("InvalidOperationException", (string)reports[0]["STACKTRACE"]);
        }

        [Fact]
        public void A_push_reaches_the_signed_in_app_which_offers_to_show_it()
        {
            using var phone = new Phone();
            var screen = phone.SignInAnew();
            // A push only arrives after the app has subscribed to the hub for user 1 and this app
            // name, so the test waits up to ten seconds for that first.
            Assert.True(SpinWait.SpinUntil(() => phone.Server.Hub.Subscribers("1", "SMARTMANAGER").Any(), 10000));

            phone.Server.Hub.Push("1", "Taras assigned you a task", "TASK", new { TASKID = 1 });

            // The alert appears asynchronously, so the screen is polled until it shows the push
            // text with both buttons.
            Assert.True(SpinWait.SpinUntil(() => screen.Send(null).Contains("-- alert: \n  Taras assigned you a task\n  [Show] [Cancel]"), 10000));
            screen.Send("cancel");
        }

        [Fact]
        public void Signing_out_ends_the_ticket_and_the_next_start_asks_to_sign_in()
        {
            using var phone = new Phone();
            Settings.Culture = "en";
            var screen = phone.SignIn();
            var ticket = Settings.Ticket;
            screen.Send("menu");
            screen.Tap("(tap)");
            screen.Tap("Sign out");

            screen.Send("ok");

            Assert.Contains("(LoginPage)", screen.Text);
            // The server ends the session asynchronously, so the store is polled. The local ticket
            // and the saved account are checked at once.
            Assert.True(SpinWait.SpinUntil(() => phone.Server.Store.SessionOf(ticket) == null, 5000));
            Assert.Null(Settings.Ticket);
            Assert.Null(DependencyService.Get<IUtility>().FindAccountForService(Settings.Url));
        }
    }
}

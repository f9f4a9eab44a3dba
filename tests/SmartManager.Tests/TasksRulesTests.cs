/*
 * Checks the rules under the task screens: each folder's list and unread counts, an assistant's
 * wider view, the comment a result needs, refusal of empty input, the older method names used for
 * an older server version, and the offline copy. Each test signs in on its own Phone. It then
 * checks the screen, the toasts or the server store. Methods reads the logged request methods
 * under the store's lock, the same lock Until takes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xunit;

namespace SmartManager.Tests
{
    /// <summary>The rules the task jobs rest on: lists and folders, the comment a result needs, the server version, the offline copy, empty input.</summary>
    public class TasksRulesTests
    {
        /// <summary>
        /// Copies the list under the store's lock, so requests still arriving cannot change it
        /// while it is read.
        /// </summary>
        static List<string> Methods(Phone phone)
        {
            lock (phone.Server.Store)
                return phone.Server.Store.Requests.Select(r => r.Method).ToList();
        }

        [Fact]
        public void Each_folder_lists_its_own_tasks_and_counts_the_unread_ones_until_they_are_read()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");
            Assert.DoesNotContain("Check the contract with the supplier", screen.Text);

            screen.Send("menu");
            // The counts come from a folder request that the sign-in starts and does not wait for.
            const string counts = @"Active\n\s+\d+\. 6\n.*\n\s+\d+\. Reports\n\s+\d+\. 1\n.*\n\s+\d+\. For approval\n\s+\d+\. 2\n";
            // Waits until the menu shows 6 unread in Active, 1 in Reports and 2 in For approval.
            Assert.Matches(counts, screen.Wait(t => Regex.IsMatch(t, counts)).Text);
            screen.Tap("Reports");
            screen.Wait("Prepare the quarterly report");
            Assert.DoesNotContain("Answer the tax office", screen.Text);
            // Opening the Reports task marks it read. Active then drops to 5 and Reports has no
            // count line, so the task was counted in both folders.
            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Send("back");
            screen.Send("menu");
            Assert.Matches(@"Active\n\s+\d+\. 5\n.*\n\s+\d+\. Reports\n\s+row", screen.Text);

            // This folder lists a task that no other folder showed, and not the Reports task.
            screen.Tap("Tasks from me");
            Assert.Contains("Check the contract with the supplier", screen.Wait("Check the contract").Text);
            Assert.DoesNotContain("Prepare the quarterly report", screen.Text);
        }

        [Fact]
        public void A_user_with_an_assistant_sees_the_tasks_the_assistant_works_on_or_all()
        {
            using var phone = new Phone();
            // For a user with an assistant, the default list lacks the contract task. The All tool
            // adds it and keeps the user's own tasks.
            var screen = phone.SignIn("TARAS", "taras1").Wait("Issue the power of attorney");
            Assert.DoesNotContain("Check the contract with the supplier", screen.Text);

            screen.Send("tool All");
            Assert.Contains("Check the contract with the supplier", screen.Wait("Check the contract").Text);
            Assert.Contains("Issue the power of attorney", screen.Text);
        }

        [Fact]
        public void A_task_that_needs_a_comment_gets_one_before_it_is_finished()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Update the price list").Wait("New prices from January");
            screen.Send("tool Perform");
            // Done with an empty editor is refused with a toast. Only after a comment is typed
            // does the status become +.
            screen.Tap("[Done]");
            Assert.Contains("[toast] Specify the result", phone.Output.ToString());
            screen.Send($"type {screen.N("editor")} Prices are on the site");
            screen.Tap("[Done]");
            // The status changes on the server after the screen has settled, so Until polls the
            // store for task 103.
            Assert.True(phone.Until(() => (string)phone.Task(103)["STATUS"] == "+"));
        }

        [Fact]
        public void Empty_input_is_refused_before_anything_is_sent()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Send("tool New task");
            // Create with nothing filled in reports the missing performer first. After a
            // responsible is picked, it reports the missing task text.
            screen.Send("tool Create");
            Assert.Contains("[toast] Specify the performer", phone.Output.ToString());
            screen.Tap("Responsible");
            screen.Send($"row {screen.N("list")} 3");
            screen.Send("tool Create");
            Assert.Contains("[toast] Specify the task", phone.Output.ToString());
            screen.Send("tool Cancel");

            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Tap("[sm_send.png]");
            // Neither add method is in the log, so both refusals happened on the phone.
            Assert.DoesNotContain("SM.ADDTASK", Methods(phone));
            Assert.DoesNotContain("SM.ADDCOMMENT", Methods(phone));
        }

        [Fact]
        public void An_older_server_gets_the_desktop_and_docmanager_forms_of_the_same_jobs()
        {
            using var phone = new Phone();
            // The server's version is set to an older value before sign-in, so every task job
            // below uses the older method names.
            phone.Server.Store.Section<Dictionary<string, JsonNode>>("smProperties")["ITVERSION"] = "2018.10";
            var screen = phone.SignIn();
            var file = Path.Combine(phone.Home, "old.txt");
            File.WriteAllText(file, "old server");
            Plugin.CustomFilePicker.CrossFilePicker.PickedPath = file;

            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Send($"type {screen.N("editor: (Message)")} Via the old server");
            screen.Tap("[sm_send.png]");
            screen.Tap("[attachement.png]");
            // The upload finishes after the tap, so the attachment store is polled.
            Assert.True(phone.Until(() => phone.Server.Store.Section<List<JsonObject>>("smAttachments").Any(a => (string)a["FILENAME"] == "old.txt")));
            screen.Tap("report-template");
            screen.Send("View");
            screen.Send("tool Perform");
            Assert.True(phone.Until(() => (string)phone.Task(101)["STATUS"] == "+"));

            var methods = Methods(phone);
            // Except leaves nothing, so every older method appears in the log. Intersect is empty,
            // so none of the newer ones does.
            Assert.Empty(new[] { "DOCMANAGER.GETTASKS", "DESKTOP.GETTASKSFOLDERS", "DOCMANAGER.GETTASKINFO", "DESKTOP.TASK.ADDCOMMENT", "DESKTOP.TASK.ADDATTACHMENT",
                "DESKTOP.TASK.GETATTACHMENT", "DESKTOP.TASK.COMPLETE" }.Except(methods));
            Assert.Empty(new[] { "SM.GETTASKS", "SM.GETFOLDERS", "SM.TASK.GETINFO", "SM.ADDCOMMENT", "SM.ADDATTACHMENT", "GETATTACHMENTEX", "SM.TASK.COMPLETE" }.Intersect(methods));
            Assert.Contains(phone.Server.Store.Section<List<JsonObject>>("smComments"), m => (string)m["TEXT"] == "Via the old server");
        }

        [Fact]
        public void Without_a_network_the_lists_and_tasks_come_from_the_offline_copy_and_changes_wait_for_the_network()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Open("Prepare the quarterly report").Wait("Please use the new template.");
            screen.Send("back");
            try
            {
                // With no network and the server disposed, a fresh start can only show what the
                // earlier session saved locally.
                Connectivity.NetworkAccess = NetworkAccess.None;
                phone.Server.Dispose();

                // StartFresh clears the app's static state, so the list must come from the local
                // copy.
                screen = phone.StartFresh().Wait("Answer the tax office");
                Assert.Contains("No connection", screen.Text);
                screen.Open("Prepare the quarterly report").Wait("Please use the new template.");
                Assert.Contains("report-template", screen.Text);
                screen.Send($"type {screen.N("editor: (Message)")} Later");
                screen.Tap("[sm_send.png]");
                // A message sent now is marked for offline mode.
                Assert.Contains("Offline mode", screen.Text);
            }
            finally
            {
                // The network state is static, so it is restored even if an assertion fails, as
                // later tests expect a connection.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
            }
        }
    }
}

/*
 * Covers the case jobs through the console screen: listing and searching cases, creating one with
 * a folder, participants and a file, editing and finishing it, commenting and adding tasks,
 * managing case folders, and refusing empty input. Results are read straight from the server
 * store's JSON sections, mostly through phone.Until, because the app sends its calls
 * asynchronously. Section and Case read the store by section name and case ID. Called checks the
 * recorded requests. Printed polls the captured output through the screen's Invoke.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace SmartManager.Tests
{
    /// <summary>The case jobs (see, create, work on, file cases), one short test each, then the rules they rest on.</summary>
    public class CasesTests
    {
        static List<JsonObject> Section(Phone phone, string name) => phone.Server.Store.Section<List<JsonObject>>(name);

        /// <summary>
        /// Returns the first case with that ID, or null when the store has none yet, which lets the
        /// Until conditions return false until the case arrives.
        /// </summary>
        static JsonObject Case(Phone phone, int id) => Section(phone, "smCases").FirstOrDefault(k => (int)k["ID"] == id);

        static bool Called(Phone phone, string method)
        {
            // The request list is read under the store's lock, as the app may still be adding
            // calls to it.
            lock (phone.Server.Store)
                return phone.Server.Store.Requests.Any(r => r.Method == method);
        }

        /// <summary>Whether the phone printed the text (within ten seconds); read on the main thread, which prints the screen.</summary>
        static bool Printed(Phone phone, string text) => System.Threading.SpinWait.SpinUntil(() =>
        {
            var output = "";
            // The copy is taken inside Invoke while holding Console.Out's lock, so it is not made
            // while another write holding that lock is under way. SpinUntil gives up after 10000
            // ms and returns false.
            phone.Screen.Invoke(() => { lock (System.Console.Out) output = phone.Output.ToString(); });
            return output.Contains(text);
        }, 10000);

        /// <summary>Signs in and opens the cases of the menu entry (Cases: all of them, or a folder).</summary>
        static ConsoleScreen Cases(Phone phone, string entry = "Cases", string login = "OLENA", string password = "olena1")
        {
            // The document list is waited for first, so the menu is only opened once sign-in has
            // finished.
            var screen = phone.SignIn(login, password).Wait("(DocsListPage)");
            screen.Send("menu");
            screen.Wait(entry).Tap(entry, "Cases");
            return screen.Wait("(CasesPage)");
        }

        /// <summary>Opens the case's Description tab.</summary>
        static ConsoleScreen Describe(ConsoleScreen screen, string name)
        {
            screen.Open(name).Wait("(EditCasePage)");
            screen.Tap("[Description]");
            return screen.Wait("Status");
        }

        [Fact]
        public void The_case_list_shows_my_cases_finds_them_by_text_and_refreshes()
        {
            using var phone = new Phone();
            var screen = Cases(phone).Wait("Website relaunch");
            Assert.Contains("Office move", screen.Text);
            Assert.Contains("Year-end audit", screen.Text);
            Assert.DoesNotContain("Hiring a driver", screen.Text);

            screen.Send($"type {screen.N("search:")} LANDLORD");
            // The search term is typed in capitals, and the assertion waits until the field shows
            // it before checking which cases remain.
            Assert.DoesNotContain("Year-end audit", screen.Wait("\"LANDLORD\"").Text);
            Assert.Contains("Office move", screen.Text);

            screen.Send($"type {screen.N("search:")}");
            // The case is renamed in the store while the search is empty. Only a pull that fetches
            // from the server again can bring the new name onto the screen.
            lock (phone.Server.Store)
                Case(phone, 2)["NAME"] = "Audit of 2026";
            screen.Send($"pull {screen.N("list")}");
            Assert.Contains("Audit of 2026", screen.Wait("Audit of 2026").Text);
        }

        [Fact]
        public void A_new_case_is_created_in_a_folder_with_its_participants_and_files_and_opens()
        {
            using var phone = new Phone();
            var file = Path.Combine(phone.Home, "party-budget.txt");
            File.WriteAllText(file, "Budget");
            // The picker path is static. This test relies on the create page's attachment button
            // to hand over this file.
            Plugin.CustomFilePicker.CrossFilePicker.PickedPath = file;
            var screen = Cases(phone);

            screen.Send("tool New case");
            screen.Send($"type {screen.N("(Case title...)")} Staff party");
            screen.Send($"type {screen.N("(Purpose...)")} A party for the team");
            screen.Tap("+  Folder");
            screen.Open("Projects");
            screen.Tap("+  Participants");
            screen.Open("Taras Melnyk");
            screen.Send("tool Choose");
            screen.Tap("[attachement.png]");
            screen.Wait("party-budget").Send("tool Create");

            // The new case is expected under ID 5. The test waits until its member list holds one
            // entry, which means the create call has been stored in full.
            Assert.True(phone.Until(() => Case(phone, 5)?["MEMBERS"]?.AsArray().Count == 1));
            var added = Case(phone, 5);
            // USERIDADD "1" is the signed-in author. FOLDERS["1"] and MEMBERS[0] hold the IDs of
            // the chosen folder and participant.
            Assert.Equal(("Staff party", "A party for the team", "1", 1, "2"),
                ((string)added["NAME"], (string)added["PURPOSE"], (string)added["USERIDADD"], (int)added["FOLDERS"]["1"], (string)added["MEMBERS"][0]));
            // Attachments point at their case through KEY, written as CASE: followed by the case
            // ID.
            Assert.True(phone.Until(() => Section(phone, "smAttachments").Any(a => (string)a["KEY"] == "CASE:5" && (string)a["FILENAME"] == "party-budget.txt")));
            Assert.True(Printed(phone, "== Case (EditCasePage)"));
        }

        [Fact]
        public void The_author_edits_a_case_finishes_it_and_changes_its_participants()
        {
            using var phone = new Phone();
            var screen = Describe(Cases(phone), "Office move");

            screen.Send($"type {screen.N("editor: \"Office move\"")} Office move to Kyiv");
            Assert.True(phone.Until(() => (string)Case(phone, 1)["NAME"] == "Office move to Kyiv"));

            screen.Tap("In work");
            // Choosing Finished must end with STATUS "+" in the store and the new label on the
            // page.
            screen.Send("Finished");
            Assert.True(phone.Until(() => (string)Case(phone, 1)["STATUS"] == "+"));
            Assert.Contains("Finished", screen.Wait("Finished").Text);

            screen.Tap("Participants");
            // Each Open in the chooser switches a person on or off. After Choose, the stored list
            // must be exactly ["3"].
            screen.Open("Maria Shevchuk");
            screen.Open("Taras Melnyk");
            screen.Send("tool Choose");
            Assert.True(phone.Until(() => Case(phone, 1)["MEMBERS"].AsArray().Select(m => (string)m).SequenceEqual(new[] { "3" })));
            Assert.Contains("[Maria Shevchuk]", screen.Wait("[Maria Shevchuk]").Text);
        }

        [Fact]
        public void A_case_gets_a_comment_an_attachment_and_a_new_task()
        {
            using var phone = new Phone();
            var file = Path.Combine(phone.Home, "floor-plan.txt");
            File.WriteAllText(file, "Floor plan");
            // The comment bar's attachment button uses a different picker from the one in the
            // create test, so this test sets that picker's static path.
            Plugin.FilePicker.CrossFilePicker.PickedPath = file;
            var screen = Describe(Cases(phone), "Office move");

            screen.Send($"type {screen.N("(Message)")} The movers come on Monday");
            screen.Tap("[sm_send.png]");
            screen.Tap("[attachement.png]");
            Assert.Contains("floor-plan.txt", screen.Wait("floor-plan.txt").Text);
            Assert.True(phone.Until(() => Section(phone, "smAttachments").Any(a => (string)a["KEY"] == "CASE:1" && (string)a["FILENAME"] == "floor-plan.txt")));
            Assert.Contains(Section(phone, "smComments"), m => (string)m["KEY"] == "CASE:1" && (string)m["TEXT"] == "The movers come on Monday");

            screen.Send("tool New task");
            screen.Send($"type {screen.N("Task title")} Book the movers");
            screen.Tap("Responsible");
            screen.Open("Taras Melnyk");
            screen.Send("tool Create");
            // The task created from the case is expected under ID 112 and carries the case's ID in
            // CASEID.
            Assert.True(phone.Until(() => phone.Task(112) != null));
            Assert.Equal(1, (int)phone.Task(112)["CASEID"]);

            screen.Wait("(DocsListPage)").Send("menu");
            screen.Tap("Cases");
            screen.Wait("Office move").Open("Office move");
            Assert.Contains("Book the movers", screen.Wait("Book the movers").Text);
        }

        [Fact]
        public void Case_folders_are_added_deleted_and_a_case_is_moved_to_another()
        {
            using var phone = new Phone();
            var screen = Describe(Cases(phone), "Office move");

            screen.Tap("Projects", "Folder");
            screen.Send("tool Add");
            screen.Send("Insurance");
            screen.Wait("Insurance");
            // Deleting a folder through its menu must leave the store's folders in order, with the
            // new one last.
            screen.Tap("(menu Delete)", "Audits");
            Assert.True(phone.Until(() => Section(phone, "smCaseFolders").Select(f => (string)f["NAME"]).SequenceEqual(new[] { "Projects", "Staff", "Insurance" })));

            screen.Open("Insurance");
            // Moving the case to the new folder stores that folder's ID, 4, for case 1. Case 2's
            // value stays 0.
            Assert.True(phone.Until(() => (int)Case(phone, 1)["FOLDERS"]["1"] == 4));
            Assert.Equal(0, (int)Case(phone, 2)["FOLDERS"]["1"]);

            screen.Send("menu");
            screen.Tap("Insurance");
            Assert.Contains("Office move", screen.Wait("(CasesPage)").Wait("Office move").Text);

            // Job 3: the menu deletes a case folder swiped aside; other rows do not swipe; a pull shows the folders as the server has them.
            screen.Send("menu");
            // Row 1 is the Cases entry, which must refuse to swipe. Only a folder row swipes, and
            // tapping its swiped action deletes that folder.
            screen.Send($"swipe {screen.N("list")} 1");
            Assert.Contains("? the row does not swipe", phone.Output.ToString());
            screen.Send($"swipe {screen.N("list")} {screen.RowOf("Projects")}");
            screen.Tap("(tap)", "swiped:");
            Assert.True(phone.Until(() => !Section(phone, "smCaseFolders").Any(f => (string)f["NAME"] == "Projects")));
            // Right after the delete, the menu still lists the folder, lower down. Only the pull
            // shows the folders as the server now has them.
            Assert.Matches(@"Cases\n.*\n.*Insurance\n.*\n.*Analytics\n.*\n.*Projects\n", screen.Send("show"));
            Assert.Matches(@"Analytics\n.*\n.*Insurance\n.*\n.*Feed\n", screen.Send($"pull {screen.N("list")}"));
        }

        [Fact]
        public void A_folder_lists_only_its_cases()
        {
            using var phone = new Phone();
            var screen = Cases(phone, "Projects").Wait("Office move");
            Assert.DoesNotContain("Year-end audit", screen.Text);
            Assert.DoesNotContain("Website relaunch", screen.Text);

            screen.Send("menu");
            screen.Tap("Audits");
            Assert.Contains("Year-end audit", screen.Wait("(CasesPage)").Wait("Year-end audit").Text);
            Assert.DoesNotContain("Office move", screen.Text);
        }

        [Fact]
        public void Empty_titles_folder_names_and_comments_are_not_sent()
        {
            using var phone = new Phone();
            var screen = Cases(phone);

            // This sends an empty comment, confirms an empty folder name and creates a case with
            // no title. Only the toast may result, and none of the three server calls is recorded.
            Describe(screen, "Office move");
            screen.Tap("[sm_send.png]");
            screen.Tap("Projects", "Folder");
            screen.Send("tool Add");
            screen.Send("ok");
            screen.Send("back");
            screen.Send("back");
            screen.Wait("(CasesPage)").Send("tool New case");
            screen.Send("tool Create");
            Assert.True(Printed(phone, "[toast] Specify the case title"));
            Assert.False(Called(phone, "SM.CASE.ADD") || Called(phone, "SM.ADDCOMMENT") || Called(phone, "SM.CASE.ADDFOLDER"));
        }
    }
}

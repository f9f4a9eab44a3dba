/*
 * Runs the SmartManager task jobs end to end. Each test makes a new Phone, whose constructor
 * starts an in-process server and a new HOME folder. It signs in through TasksKit and drives the
 * console screen by the texts it shows, then checks the server's smTasks, smComments or
 * smAttachments sections or its request log. Phone.Requests and TasksKit.Until read the store
 * under its lock, since the app may still be calling after a step returns. Disposing each Phone at
 * the end of its test signs out and deletes the folder, so a test sees only the server's starting
 * data and its own changes.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace SmartManager.Tests
{
    /// <summary>The task jobs, one short test each, from the sign-in page through the app's own screens.</summary>
    public class TasksTests
    {
        /// <summary>
        /// Reads STATUS from the task's entry in smTasks. Task returns null for an ID it does not
        /// find, so this throws rather than returning null. The tests expect "+" after Perform, ""
        /// after Return to work, "*" after a drag to In work and "-" after Decline.
        /// </summary>
        static string Status(Phone phone, int id) => (string)phone.Task(id)["STATUS"];

        [Fact]
        public void The_welcome_page_signs_in_to_the_demo_and_connects_a_project()
        {
            // The demo phone is disposed at the end of this block, before the second Phone's
            // constructor points the app settings and console output at a new server.
            using (var demo = new Phone())
            {
                Xamarin.Essentials.Preferences.Set("URLSKEY", null);
                Xamarin.Essentials.Preferences.Set("URLKEY", null);
                Xamarin.Essentials.Preferences.Set("DEFAULTURLKEY", demo.Server.BaseUrl);
                demo.StartFresh().Tap("[Demo project]");
                Assert.Contains("(DocsListPage)", demo.Screen.Wait("(DocsListPage)").Text);
                // Takes the last AUTH.LOGIN call from the request log and expects its parameters
                // to hold "demo1".
                Assert.Contains("demo1", demo.Requests().Last(r => r.Method == "AUTH.LOGIN").Params);
            }
            using var phone = new Phone();
            // Only the saved address lists are cleared here; the address is typed by hand on the
            // set-up page.
            Xamarin.Essentials.Preferences.Set("URLSKEY", null);
            Xamarin.Essentials.Preferences.Set("URLKEY", null);
            var screen = phone.StartFresh();

            screen.Tap("[Set up my project]");
            screen.Type("Web service address", phone.Server.BaseUrl);
            screen.Tap("[Connect]");
            // Connecting to a typed address ends on the login page, not on a task list.
            Assert.Contains("(LoginPage)", screen.Wait("(LoginPage)").Text);
        }

        [Fact]
        public void Opening_a_task_shows_its_attachments_comments_and_subtasks_and_marks_it_read()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            // Open waits until "(busy)" is gone before tapping the row; the extra wait is for the
            // subtask, which shows after the card's page has appeared.
            screen.Open("Prepare the quarterly report").Wait("Gather the sales figures");
            Assert.Contains("report-template", screen.Text);
            Assert.Contains("Please use the new template.", screen.Text);
            // The READ array of task 101 is expected to hold "1" once the card has been opened.
            Assert.Contains("1", phone.Task(101)["READ"].AsArray().Select(n => (string)n));
        }

        [Fact]
        public void Perform_completes_a_task_and_return_to_work_reopens_it()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            // Waiting for the attachment's name keeps the toolbar command from firing before the
            // card has loaded.
            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Send("tool Perform");
            // Read with no Until, so this relies on Send returning only after the screen has
            // settled.
            Assert.Equal("+", Status(phone, 101));

            // The task has left the Active folder, so it is opened again from Done.
            screen.Send("menu");
            screen.Tap("Done");
            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Send("tool Return to work");
            Assert.Equal("", Status(phone, 101));
        }

        [Fact]
        public void The_performer_returns_a_task_to_its_author_with_a_reason()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Prepare the quarterly report").Wait("report-template");
            // The reason is typed into the first element whose line holds "editor"; after Done the
            // task's PERFORMERID is expected to be "2".
            screen.Tap("[Return to executor]");
            screen.Send($"type {screen.N("editor")} Not my department");
            screen.Tap("[Done]");
            Assert.Equal("2", (string)phone.Task(101)["PERFORMERID"]);
        }

        [Fact]
        public void The_author_deletes_a_task()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            // Task 102 is listed only under Tasks from me, so the folder is changed first.
            screen.Send("menu");
            screen.Tap("Tasks from me");
            screen.Open("Check the contract with the supplier").Wait("Check the contract");
            screen.Send("tool More");
            screen.Send("Delete task");
            screen.Send("ok");
            // Task uses FirstOrDefault, so a deleted task reads as null.
            Assert.Null(phone.Task(102));
        }

        [Fact]
        public void A_new_task_and_a_subtask_are_created_for_the_chosen_performer()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            // Row 3 of the people list is picked as the responsible person; the created task is
            // expected to have PERFORMERID "2" and ADDEDID "1".
            screen.Send("tool New task");
            screen.Send($"type {screen.N("Task title")} Call the bank");
            screen.Tap("Responsible");
            screen.Send($"row {screen.N("list")} 3");
            screen.Send("tool Create");
            // The last entry of smTasks is taken as the task just created.
            var task = phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smTasks").Last();
            Assert.Equal(("Call the bank", "2", "1"), ((string)task["NAME"], (string)task["PERFORMERID"], (string)task["ADDEDID"]));

            screen.Open("Prepare the quarterly report").Wait("report-template");
            // A subtask is created from the open card, so PARENTID, read as a number unlike the
            // string fields, is expected to be 101.
            screen.Send("tool Add subtask");
            screen.Send($"type {screen.N("Task title")} Check the costs");
            screen.Tap("Responsible");
            screen.Send($"row {screen.N("list")} 1");
            screen.Send("tool Create");
            task = phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smTasks").Last();
            Assert.Equal(("Check the costs", "3", 101), ((string)task["NAME"], (string)task["PERFORMERID"], (int)task["PARENTID"]));
            // The new subtask is expected to show on the card as well as on the server.
            Assert.Contains("Check the costs", screen.Wait("Check the costs").Text);
        }

        [Fact]
        public void A_comment_is_shown_and_kept_by_the_server()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Prepare the quarterly report").Wait("report-template");
            // The comment box is found by its empty-text label "(Message)" on the editor's line.
            screen.Send($"type {screen.N("editor: (Message)")} The draft is ready");
            screen.Tap("[sm_send.png]");
            Assert.Contains("The draft is ready", screen.Text);
            // The server keeps the comment under the key "TASK:101" with USERID "1".
            Assert.Contains(phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smComments"),
                m => (string)m["KEY"] == "TASK:101" && (string)m["TEXT"] == "The draft is ready" && (string)m["USERID"] == "1");
        }

        [Fact]
        public void Attachments_are_added_opened_and_deleted()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            // The file is written in the phone's HOME folder, which Dispose deletes, and is handed
            // to the picker as its next result.
            var file = Path.Combine(phone.Home, "figures.txt");
            File.WriteAllText(file, "North: 10");
            Plugin.CustomFilePicker.CrossFilePicker.PickedPath = file;

            screen.Open("Prepare the quarterly report").Wait("report-template");
            screen.Tap("[attachement.png]");
            var attachments = phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smAttachments");
            // Until polls under the store's lock for up to ten seconds, as the upload may end
            // after the tap returns.
            Assert.True(phone.Until(() => attachments.Any(a => (string)a["KEY"] == "TASK:101" && (string)a["FILENAME"] == "figures.txt")));

            screen.Tap("report-template");
            screen.Send("View");
            // Viewing an attachment prints an "[open]" line with the file's path to Output, which
            // is matched here.
            Assert.Matches(@"\[open\] .*report-template\.txt", phone.Output.ToString());

            screen.Tap("figures");
            screen.Send("Delete");
            // Deleting the attachment added above is checked by its file name alone.
            Assert.True(phone.Until(() => !attachments.Any(a => (string)a["FILENAME"] == "figures.txt")));
        }
    
        [Fact]
        public void The_author_edits_the_title_description_and_performer()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Send("menu");
            screen.Tap("Tasks from me");
            screen.Open("Check the contract with the supplier").Wait("Terms of delivery");
            // Row 1 of the people list is expected to make PERFORMERID "3".
            screen.Tap("Responsible");
            screen.Send($"row {screen.N("list")} 1");
            screen.Send($"type {screen.N("Check the contract")} Check the new contract");
            screen.Send($"type {screen.N("Terms of delivery")} Delivery by January");
            screen.Send("back");
            // The edits are saved on leaving the card, so the server is polled rather than read at
            // once.
            Assert.True(phone.Until(() => (string)phone.Task(102)["PERFORMERID"] == "3"));
            Assert.Equal(("Check the new contract", "Delivery by January"), ((string)phone.Task(102)["NAME"], (string)phone.Task(102)["DESCRIPT"]));

            // A participant with the COEXECUTOR role is added straight to the stored task, under
            // the store's lock as the app's calls are served while the test runs; the second edit
            // then checks that such a task can still be saved.
            lock (phone.Server.Store)
                phone.Task(102)["PARTICIPANTS"].AsArray().Add(new JsonObject { ["USERID"] = "99", ["ROLE"] = "COEXECUTOR" });
            screen.Send("menu");
            screen.Tap("Tasks from me");
            screen.Open("Check the new contract").Wait("Delivery by January");
            screen.Send($"type {screen.N("Delivery by January")} Delivery by February");
            screen.Send("back");
            Assert.True(phone.Until(() => (string)phone.Task(102)["DESCRIPT"] == "Delivery by February"));
        }

        [Fact]
        public void The_star_pins_a_task_to_the_favorites_and_unpins_it()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");

            // InRow finds the first element showing the empty star after the "row K:" line of that
            // task, so the star of this row is tapped and no other.
            screen.Send($"tap {screen.InRow("Answer the tax office", "(sm_star_border.png)")}");
            // PINNED may be absent at first, hence the null-conditional read compared with true.
            Assert.True(phone.Until(() => phone.Task(111)["PINNED"]?.AsArray().Any(n => (string)n == "1") == true));
            screen.Send("menu");
            screen.Tap("Favorites");
            screen.Wait("Answer the tax office");
            // The Favorites list is expected to show the filled star for the pinned task, and
            // tapping it clears PINNED.
            screen.Tap("(sm_star.png)");
            Assert.True(phone.Until(() => !phone.Task(111)["PINNED"].AsArray().Any()));
        }

        [Fact]
        public void A_card_opens_on_the_first_tap_after_its_star_and_the_badge_counts_the_unread_tasks_down()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");
            // The unread count comes from a folder request that the sign-in does not wait for.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Tools.DocumentFilter.GetInstance().AllUnreadedCount > 0, 10000));

            // The first tap hits the star, and the card must not open from it.
            screen.Send($"tap {screen.InRow("Answer the tax office", "(sm_star_border.png)")}");
            Assert.DoesNotContain("(EditDocumentTaskAttachmentPage)", screen.Text);
            // The next tap on the row's own "(tap)" element opens the card.
            screen.Send($"tap {screen.InRow("Answer the tax office", "(tap)")}");
            Assert.Contains("(EditDocumentTaskAttachmentPage)", screen.Wait("(EditDocumentTaskAttachmentPage)").Text);
            // Output must hold a "[badge] 5" line once the card has opened.
            Assert.Contains("[badge] 5", phone.Output.ToString());
        }

        [Fact]
        public void Dragging_a_card_on_the_kanban_changes_its_status_but_not_for_a_generated_task()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");

            screen.Send("tool Actions");
            // The drag names the kanban element, the task's row number from RowOf and the target
            // column's title.
            screen.Send($"drag {screen.N("kanban")} {screen.RowOf("Answer the tax office")} In work");
            Assert.True(phone.Until(() => Status(phone, 111) == "*"));

            // Task 105 is a generated task: the move is refused with a toast, and its status stays
            // "".
            screen.Send($"drag {screen.N("kanban")} {screen.RowOf("Approve the purchase order")} Performed");
            Assert.Contains("[toast] You cannot move an autogenerated task", phone.Output.ToString());
            Assert.Equal("", Status(phone, 105));
        }

        [Fact]
        public void Checked_tasks_are_performed_together()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");

            // Holding a row starts selection: the header shows the selected count and the toolbar
            // shows the commands for checked tasks.
            screen.Send($"hold {screen.InRow("Answer the tax office", "(tap)")}");
            Assert.Contains("== 1 (DocsListPage)", screen.Text);
            Assert.Contains("toolbar: Actions | New task | Return to work | Perform | Cancel", screen.Text);
            // The element numbered one after the row's "(tap)" element is the one tapped to add
            // this task to the selection, taking the count to 2.
            screen.Send($"tap {screen.InRow("Prepare the quarterly report", "(tap)") + 1}");
            Assert.Contains("== 2 (DocsListPage)", screen.Text);
            screen.Send("tool Perform");
            // Both checked tasks are expected to be performed by the single Perform.
            Assert.True(phone.Until(() => Status(phone, 111) == "+" && Status(phone, 101) == "+"));

            // Performing task 103 shows a page asking for a reason instead of completing it.
            screen.Send($"hold {screen.Wait("Update the price list").InRow("Update the price list", "(tap)")}");
            screen.Send("tool Perform");
            screen.Wait("(ReasonPage)");
            // Counts the list requests before Cancel, so the wait below can tell when the list has
            // been asked for again.
            var lists = phone.Requests().Count(r => r.Method == "SM.GETTASKS");
            screen.Send("tool Cancel");
            // Reads Store.Requests directly, since Until already holds the store's lock.
            Assert.True(phone.Until(() => phone.Server.Store.Requests.Count(r => r.Method == "SM.GETTASKS") > lists));
            // After Cancel the log must hold no SM.TASK.COMPLETE call with taskID 103, and its
            // status stays "*".
            Assert.DoesNotContain(phone.Requests(), r => r.Method == "SM.TASK.COMPLETE" && (int)JsonNode.Parse(r.Params)["taskID"] == 103);
            Assert.Equal("*", Status(phone, 103));
        }
    
        [Fact]
        public void A_generated_document_is_approved_after_signing_and_a_yes_and_another_is_rejected_with_a_reason()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            // The key file must be on the phone before signing; "key1" sent below is its password.
            phone.GiveKey();

            screen.Open("Approve the purchase order").Wait("[Approve]");
            screen.Tap("[Approve]");
            screen.Send("key1");
            // After signing, the app asks to approve an order that is over budget, and "Yes" goes
            // on.
            Assert.Contains("The order is over the quarter's budget. Approve it anyway?", screen.Text);
            screen.Send("Yes");
            Assert.True(phone.Until(() => Status(phone, 105) == "+"));
            // Approving is expected to add a generated task with ARSO "PO" for performer "3".
            Assert.Contains(phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smTasks"),
                t => (string)t["ARSO"] == "PO" && (string)t["PERFORMERID"] == "3" && (bool)t["ISGENERATE"]);

            // Reopened, the approved document shows its status on the approve buttons of both tabs.
            screen.Send("menu");
            screen.Tap("Done");
            screen.Open("Approve the purchase order").Wait("[Approve]");
            // The open card is reached through the flyout's detail navigation page, to read its
            // buttons' fonts.
            var page = (View.EditDocumentTaskAttachmentPage)((Xamarin.Forms.NavigationPage)((Xamarin.Forms.FlyoutPage)screen.App.MainPage).Detail).CurrentPage;
            bool bold(string button) => ((Xamarin.Forms.Button)page.FindByName(button)).FontAttributes == Xamarin.Forms.FontAttributes.Bold;
            // This Wait overload ignores the screen's text and polls until both approve buttons
            // are bold, for up to ten seconds.
            screen.Wait(_ => bold("approvePhoneButton") && bold("approveAttachmentPhoneButton"));
            Assert.True(bold("approvePhoneButton") && bold("approveAttachmentPhoneButton"));
            screen.Send("back");
            screen.Send("menu");
            screen.Tap("Active");

            // Declining another document with a reason sets its status to "-".
            screen.Open("Sign the resolution on the memo").Wait("[Decline]");
            screen.Tap("[Decline]");
            screen.Send($"type {screen.N("editor")} Too early");
            screen.Tap("[Done]");
            Assert.True(phone.Until(() => Status(phone, 106) == "-"));
        }

        [Fact]
        public void An_attachment_is_signed_by_mobile_id_once_downloaded_its_signature_listed_and_verified_and_the_order_approved()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            screen.Send("menu");
            // Taps the first "(tap)" element of the menu; the settings then show once "Sign out"
            // appears.
            screen.Tap("(tap)");
            // The signature type and operator are set by picker, and the phone number by typing
            // into the entry after its label.
            screen.Send($"pick {screen.Wait("Sign out").N("Signature type:")} Mobile ID");
            screen.Send($"pick {screen.N("Operator:")} KSOperator");
            screen.Type("Phone number", "380501112233");
            screen.Send("tool Done");

            screen.Open("Approve the purchase order").Wait("[Approve]");
            screen.Send("tool More");
            screen.Send("Sign attachment");
            screen.Send("ok");
            // The signature is made in the background, so Output is polled for its toast.
            Assert.True(phone.Until(() => phone.Output.ToString().Contains("[toast] Signature created")));

            screen.Tap("[file.png]");
            screen.Tap("order-17");
            screen.Tap("[arrow_up.png]");
            Assert.Contains("File saved in", screen.Text);
            screen.Send("Cancel");
            // The downloaded attachment is saved as Documents/order-17.txt under the phone's HOME
            // folder.
            Assert.True(File.Exists(Path.Combine(phone.Home, "Documents", "order-17.txt")));
            screen.Send("tool More");
            screen.Send("Attachment signatures");
            screen.Wait("(award_yellow.png)");
            Assert.Contains("Olena Kovalenko", screen.Text);
            // Tapping the yellow award verifies the signature: the icon turns green and the log
            // gains a VERIFYATTACHMENTSIGNATURE call.
            screen.Tap("(award_yellow.png)");
            Assert.Contains("(award_green.png)", screen.Wait("(award_green.png)").Text);
            Assert.Contains(phone.Requests(), r => r.Method == "VERIFYATTACHMENTSIGNATURE");

            screen.Send("back");
            // With the attachment signed, approving sends "ok" and then "Yes" to the budget
            // question, and task 105 is expected to become "+".
            screen.Tap("[Approve]");
            screen.Send("ok");
            screen.Send("Yes");
            Assert.True(phone.Until(() => Status(phone, 105) == "+"));
        }

        [Fact]
        public void The_author_signs_the_task_and_its_signature_is_checked()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            phone.GiveKey();

            screen.Send("menu");
            screen.Tap("Tasks from me");
            screen.Open("Issue the power of attorney").Wait("For the new driver");
            screen.Send("tool More");
            screen.Send("Sign task");
            screen.Send("key1");
            // HASSIGN may be absent, hence the nullable read.
            Assert.True(phone.Until(() => (bool?)phone.Task(110)["HASSIGN"] == true));

            screen.Send("menu");
            screen.Tap("Tasks from me");
            screen.Open("Issue the power of attorney").Wait("For the new driver");
            // The toolbar item is named by the text the app shows for it.
            screen.Send("tool Подпись");
            Assert.Contains("Signed by Olena Kovalenko", screen.Wait("Signed by").Text);
        }
    
        [Fact]
        public void The_list_is_searched_locally_then_on_the_server_and_the_done_folder_lists_done_tasks()
        {
            using var phone = new Phone();
            var screen = phone.SignIn().Wait("Answer the tax office");

            // Typing in the search box filters the loaded list on the phone: the other task leaves
            // the screen.
            screen.Send($"type {screen.N("search:")} report");
            Assert.Contains("Prepare the quarterly report", screen.Text);
            Assert.DoesNotContain("Answer the tax office", screen.Text);

            screen.Send($"type {screen.N("search:")} supplies");
            // A text with no local match is searched on the server through the button, and a done
            // task is found.
            screen.Tap("[Search all documents]");
            Assert.Contains("Order office supplies", screen.Wait("Order office supplies").Text);
            // A new search text replaces the server's results.
            screen.Send($"type {screen.N("search:")} the contract");
            Assert.Contains("Check the contract with the supplier", screen.Wait("Check the contract").Text);
            Assert.DoesNotContain("Order office supplies", screen.Text);
            // Typing nothing clears the search and brings back the Active folder's own list.
            screen.Send($"type {screen.N("search:")}");
            Assert.Contains("Answer the tax office", screen.Wait("Answer the tax office").Text);
            Assert.DoesNotContain("Check the contract", screen.Text);

            screen.Send("menu");
            screen.Tap("Done");
            Assert.Contains("Order office supplies", screen.Wait("Order office supplies").Text);
            Assert.DoesNotContain("Prepare the quarterly report", screen.Text);
        }

        [Fact]
        public void A_task_is_bound_to_a_case_and_moved_to_another()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Prepare the quarterly report").Wait("report-template");
            // The label "+  Case" has two spaces and is matched as it stands.
            screen.Tap("+  Case");
            screen.Wait("Office move").Open("Office move");
            Assert.True(phone.Until(() => (int?)phone.Task(101)["CASEID"] == 1));
            screen.Wait("Office move").Tap("Office move");
            screen.Wait("Year-end audit").Open("Year-end audit");
            Assert.True(phone.Until(() => (int?)phone.Task(101)["CASEID"] == 2));
            // Moving to another case sends three bind calls, true then false then true;
            // ToJsonString gives each flag as its JSON text.
            Assert.Equal(new[] { "true", "false", "true" }, phone.Requests().Where(r => r.Method == "SM.CASE.BINDTASK").Select(r => JsonNode.Parse(r.Params)["bind"].ToJsonString()));
        }

        [Fact]
        public void A_business_object_gets_an_attachment_of_a_chosen_type()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            var file = Path.Combine(phone.Home, "estimate.txt");
            File.WriteAllText(file, "12 chairs");
            // The file picker used for business objects is set here, a different one from that of
            // the attachment test.
            Plugin.FilePicker.CrossFilePicker.PickedPath = file;

            screen.Open("Budget request: office chairs").Wait("budget-request.txt");
            // Finds the first "(tap)" element after the line of the business object's attachment
            // button.
            screen.Send($"tap {screen.N("(tap)", "[attachement.png] (off)")}");
            screen.Wait("[Estimate]");
            // The attachment type is chosen by its name; the file is then stored with
            // BUSINESSOBJECTKEY 501 under "TASK:107".
            screen.Send("Estimate");
            Assert.True(phone.Until(() => phone.Server.Store.Section<System.Collections.Generic.List<JsonObject>>("smAttachments")
                .Any(a => (string)a["FILENAME"] == "estimate.txt" && (int)a["BUSINESSOBJECTKEY"] == 501 && (string)a["KEY"] == "TASK:107")));
        }

        [Fact]
        public void From_a_task_the_user_reaches_its_subtask_its_parent_a_related_document_and_the_details()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Prepare the quarterly report").Wait("Gather the sales figures");
            // Tapping the subtask opens its card, and tapping the parent's title on it opens the
            // parent again; the editor's text shows which card is open.
            screen.Tap("Gather the sales figures");
            Assert.Contains("editor: \"Gather the sales figures\"", screen.Wait("editor: \"Gather").Text);
            screen.Tap("Prepare the quarterly report");
            Assert.Contains("editor: \"Prepare the quarterly report\"", screen.Wait("editor: \"Prepare").Text);

            // Three backs leave the parent, the subtask and the first card, returning to the list.
            screen.Send("back");
            screen.Send("back");
            screen.Send("back");
            screen.Open("Answer the tax office").Wait("[Details]");
            screen.Tap("[Details]");
            // The related document's line opens its page, and its own Details button leads to the
            // memo task.
            screen.Tap("No. 5: new working hours");
            screen.Wait("Related document").Tap("[Details]");
            Assert.Contains("Sign the resolution on the memo", screen.Wait("Sign the resolution").Text);
            screen.Send("tool Details");
            Assert.Contains("(HtmlDescriptionPage)", screen.Wait("(HtmlDescriptionPage)").Text);
        }

        [Fact]
        public void Two_tasks_with_forms_are_performed_in_one_run_each_with_its_own_filled_form()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();

            screen.Open("Give feedback on the new procedure").Wait("Fill in the feedback form");
            screen.Send("tool Perform");
            screen.Wait("(FormioPage)");
            // "fin" is typed into the entry after the Department label, and "done" on it picks the
            // suggestion "Finance".
            screen.Type("Department", "fin");
            screen.Send($"done {screen.N("Department") + 1}");
            Assert.Contains("entry: \"Finance\"", screen.Text);
            // Performing with the opinion empty is refused with a toast, and the form stays open.
            screen.Send("tool Perform");
            Assert.Contains("[toast] Fill in the required fields", phone.Output.ToString());
            screen.Type("Opinion", "Clear and simple");
            screen.Send("tool Perform");
            Assert.True(phone.Until(() => Status(phone, 108) == "+"));

            // The second task's form must start empty; Quantity and Price are filled anew.
            screen.Wait("(DocsListPage)").Open("Budget request: office chairs").Wait("budget-request.txt");
            screen.Send("tool Perform");
            screen.Wait("(FormioPage)").Type("Quantity", "2");
            screen.Type("Price", "40");
            screen.Send("tool Perform");
            Assert.True(phone.Until(() => Status(phone, 107) == "+"));
            screen.Wait("(DocsListPage)");
            // The stored submission keeps the first form's text, and a single SM.TASK.COMPLETE
            // call was made for 108.
            Assert.Contains("Clear and simple", (string)phone.Task(108)["SUBMISSION"]);
            Assert.Single(phone.Requests(), r => r.Method == "SM.TASK.COMPLETE" && r.Params.Contains("108"));
        }

        [Fact]
        public void The_budget_form_calculates_adds_and_downloads_a_file_before_it_is_submitted()
        {
            using var phone = new Phone();
            var screen = phone.SignIn();
            var file = Path.Combine(phone.Home, "quote.txt");
            File.WriteAllText(file, "12 chairs, 95.00 each");
            // The form's file field takes its file from the PICKED_FILE variable.
            System.Environment.SetEnvironmentVariable("PICKED_FILE", file);

            screen.Open("Budget request: office chairs").Wait("budget-request.txt");
            screen.Send("tool Perform");
            screen.Wait("(FormioPage)");
            screen.Type("Quantity", "12");
            screen.Type("Price", "95");
            screen.Tap("[Calculate the total]");
            // The form computes the total, 12 × 95 = 1140, into its entry.
            Assert.Contains("entry: \"1140\"", screen.Wait("1140").Text);
            screen.Tap("[Add a file]");
            screen.Tap("[Download quote.txt]");
            Assert.Contains("File saved in", screen.Wait("File saved in").Text);
            screen.Send("ok");
            // The downloaded copy in Documents must hold exactly the picked file's text.
            Assert.Equal("12 chairs, 95.00 each", File.ReadAllText(Path.Combine(phone.Home, "Documents", "quote.txt")));
            screen.Send("tool Perform");
            Assert.True(phone.Until(() => Status(phone, 107) == "+"));
        }
    }
}

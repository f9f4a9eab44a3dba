/*
 * Drives the warehouse app end to end through a text console. Each test builds a WmsPhone, types
 * commands such as tap, type, done, tool and menu, and asserts on the rendered screen text, on
 * counts of server calls, and on the in-process server's stored documents and positions. Screen
 * lines are addressed by number, which N finds from their visible text. Until is used after steps
 * whose result comes after a server call, and the text it returns is what gets asserted.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using WmsStandard;
using WmsStandard.View;
using Xamarin.Forms;
using Xunit;

namespace Wms.Tests
{
    /// <summary>One test a job of the warehouse app, typed on the console screen against the in-process server.</summary>
    public class JobTests
    {
        [Fact]
        public void J1_SignsInStartsOnTheLastProcessTypeAndSignsOut()
        {
            // Built without signing in, so the login page comes first and the sign-in itself is
            // under test.
            using var wms = new WmsPhone(signIn: false);
            Assert.Contains("(LoginPage)", wms.Text);
            wms.SignIn();
            // A fresh sign-in lands on the receipt type, the first of the four type ids checked
            // below.
            Assert.Contains("== Goods receipt (ProcessPage) [menu] ==", wms.Text);
            Assert.Equal(new[] { "RECEIPT", "INVENTORY", "SHIPMENT", "RETURN" }, App.AvailableTypes.Select(t => t.Id));
            Assert.Contains(WmsStandard.Helpers.Settings.BarcodePrefixes, p => p.Prefix == "SN");
            // Switching to stock count here is what the restart below is expected to reopen.
            wms.Menu("Stock count");

            // After the restart the stock count list shows again, and the call count of 2 covers
            // the type list loaded at sign-in and again on the restart.
            wms.Start();
            Assert.Contains("Number I-0002", wms.Until(t => t.Contains("Number I-0002")));
            Assert.Equal(2, wms.Calls("WMS.GETPROCESSTYPES"));

            // The ticket is read before signing out because it is the key the server's session
            // store is checked against afterwards.
            var ticket = Common.CoreStandard.Helpers.Settings.Ticket;
            wms.Menu("Sign out");
            wms.Send("Sign out");
            Assert.Contains("(LoginPage)", wms.Text);
            // The session may leave the store after the login page is already shown, so the check
            // polls for up to five seconds instead of asserting at once.
            Assert.True(SpinWait.SpinUntil(() => !wms.Phone.Server.Store.Sessions.ContainsKey(ticket), 5000));
        }

        [Fact]
        public void J2_MenuGroupsTheTypesAndOpensAGroupAsTabs()
        {
            using var wms = new WmsPhone();
            wms.Send("menu");
            // The pattern allows one line between entries and expects the shipping entry twice.
            Assert.Matches(@"Warehouse\n.*\n.*Goods receipt\n.*\n.*Stock count\n.*\n.*Shipping\n.*\n.*Shipping\n", wms.Text);
            wms.Send("menu");

            wms.Menu("Stock count");
            Assert.Contains("== Stock count (ProcessPage) [menu] ==", wms.Text);
            wms.Menu("Shipping");
            // Shipping opens as a group: its two types become tabs, and the star marks the
            // selected first tab.
            Assert.Contains("1. tab: Shipments *\n2. tab: Returns\n", wms.Text);
            Assert.Contains("Number SH-0001 / Customer Corner Shop", wms.Text);
            // Opening the group stores the type id "5" as the last process type, not a group name.
            Assert.Equal("5", WmsStandard.Helpers.Settings.LastProcessType);
            wms.Menu("Shipping");
            wms.Send("menu");
            Assert.Contains("(ProcessEditPage)", wms.More("Number SH-0001", "Edit"));
        }

        [Fact]
        public void J3_ShowsADocumentPageAtATimeWithTheCellar()
        {
            using var wms = new WmsPhone();
            // The first page holds ten documents, newest number first, so it stops at R-0003 and
            // R-0002 is not loaded yet.
            Assert.Matches(@"Number R-0012 / Date 12.03.2025 / Supplier Dnipro Foods / Status NEW / Total 4134.90(.|\n)*Number R-0003", wms.Text);
            Assert.DoesNotContain("R-0002", wms.Text);
            // The cellar counts and sums only the loaded rows: 10 of 12 documents, totalling
            // 5259.9.
            Assert.Matches(@"Loaded 10/12\n.*Documents\n.*10\n.*Total\n.*5259.9\n", wms.Text);

            // The scroll to the list's end comes after a pause of just over three seconds, and the
            // remaining rows are then expected to load.
            Thread.Sleep(3100);
            wms.Send($"scroll {wms.N("list")}");
            Assert.Contains("Number R-0001 / Date 01.03.2025 / Supplier Karpaty Water / Status POSTED / Total 1125.00", wms.Text);
            // With all 12 loaded, the total grows by R-0001's 1125.00, from 5259.9 to 6384.9.
            Assert.Matches(@"Loaded 12/12\n.*Documents\n.*12\n.*Total\n.*6384.9\n", wms.Text);
        }

        [Fact]
        public void J4_SearchesTheDocumentsAndClearsTheSearch()
        {
            using var wms = new WmsPhone();
            // The entry to type into is the line after the search label.
            wms.Send($"type {wms.N("Search") + 1} karpaty");
            // done completes the entry and starts the search, and the redraw is awaited by R-0012
            // leaving the list.
            wms.Send($"done {wms.N("\"karpaty\"")}");
            wms.Until(t => !t.Contains("R-0012"));
            // Only the four documents of the matching supplier remain, still newest first.
            Assert.Equal(new[] { "R-0010", "R-0007", "R-0004", "R-0001" }, Numbers(wms));

            // Typing with no text empties the search, and the list returns to its first page of
            // ten.
            wms.Send($"type {wms.N("\"karpaty\"")}");
            wms.Until(t => t.Contains("R-0012"));
            Assert.Equal(10, Numbers(wms).Length);
        }

        [Fact]
        public void J5_FiltersTheDocuments()
        {
            using var wms = new WmsPhone();
            // The filter form puts the operator picker after each field label, and the value entry
            // starts at 0.
            wms.Send("tool Filter");
            wms.Send($"pick {wms.N("Total") + 1} More");
            wms.Send($"type {wms.N("entry: \"0\"")} 1000");
            wms.Send("tool Apply");
            wms.Until(t => !t.Contains("R-0011"));
            // Only documents with a total above 1000 remain.
            Assert.Equal(new[] { "R-0012", "R-0003", "R-0001" }, Numbers(wms));

            wms.Send("tool Filter");
            // The second filter adds a condition rather than replacing the first. R-0010, R-0007
            // and R-0004 share the supplier but stay out, because the first filter already
            // excluded them.
            wms.Send($"pick {wms.N("Supplier") + 1} Equal");
            wms.Tap("[Supplier]");
            wms.Send($"type {wms.N("entry:")} Karpaty");
            wms.Send("tool Apply");
            wms.Until(t => !t.Contains("R-0012"));
            Assert.Equal(new[] { "R-0001" }, Numbers(wms));
        }

        [Fact]
        public void J6_OpensADocumentsPositionsTheirTabsOrItsForm()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // A receipt opens straight onto its positions, with back and menu buttons in the
            // title.
            Assert.Contains("== Receipt R-0012 (ItemsPage) [<] [menu] ==", wms.Text);
            Assert.Contains("Product Rice 1 kg / Quantity 12.000 / Price 61.50 / Sum 738.00 / Batch B1", wms.Text);

            wms.Menu("Stock count");
            wms.Tap("Number I-0001");
            // A stock count document opens as two tabs of positions, and tap 2 switches to the
            // second tab.
            Assert.Contains("1. tab: Counted *\n2. tab: Damaged\n", wms.Text);
            Assert.Contains("Product Buckwheat 1 kg / Quantity 118", wms.Text);
            wms.Send("tap 2");
            Assert.Contains("Product Rice 1 kg / Quantity 2 / Reason Wet", wms.Text);

            wms.Menu("Shipping");
            wms.Tap("Number SH-0001");
            // Tapping a shipment opens its edit form instead of a positions list.
            Assert.Contains("== Shipment SH-0001 (ProcessEditPage) [<] [menu] ==", wms.Text);
        }

        [Fact]
        public void J7_PagesAndSearchesThePositions()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // Positions are paged like documents: 10 of 12 lines come first, and their quantities
            // sum to 75.
            Assert.Matches(@"Lines 10/12\n.*Lines\n.*10\n.*Quantity\n.*75\n", wms.Text);
            Thread.Sleep(4100);
            wms.Send($"scroll {wms.N("list")}");
            // The last two lines add 3 to the quantity, taking it from 75 to 78.
            Assert.Matches(@"Lines 12/12\n.*Lines\n.*12\n.*Quantity\n.*78\n", wms.Text);

            wms.Send($"type {wms.N("Search") + 1} rice");
            wms.Send($"done {wms.N("\"rice\"")}");
            wms.Until(t => !t.Contains("Buckwheat"));
            // The search keeps the three rice lines and drops the buckwheat lines.
            Assert.Equal(3, Regex.Matches(wms.Text, "Product Rice 1 kg").Count);
            Assert.DoesNotContain("Buckwheat", wms.Text);
        }

        [Fact]
        public void J8_OpensAndAddsChildPositions()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // More opens the row's context menu, and Open children shows the serial positions
            // under the rice line, titled with the product name.
            wms.More("Product Rice 1 kg / Quantity 12.000", "Open children");
            Assert.Contains("== Rice 1 kg (ItemsPage) [<] [menu] ==", wms.Text);
            Assert.Matches(@"Serial number SN-0002 / Best before 30.09.2025(.|\n)*Serial number SN-0001", wms.Text);

            // The first Add position opens the serial form, and the second, on that form, saves
            // it.
            wms.Send("tool Add position");
            wms.Send($"type {wms.N("(Serial number)")} SN-0003");
            wms.Send("tool Add position");
            Assert.Contains("Serial number SN-0003", wms.Until(t => t.Contains("Serial number SN-0003")));
            var serial = wms.Store(d => d.Positions.Single(p => Server.Wms.Str(p["CONTENT"], "SERIALNO") == "SN-0003"));
            // The stored serial belongs to document 1012 (R-0012), sits under parent position 5012
            // (the rice line), and is typed SERIAL.
            Assert.Equal(("1012", "5012", "SERIAL"), (Server.Wms.Str(serial, "DOCUMENTID"), Server.Wms.Str(serial, "ParentItemId"), Server.Wms.Str(serial, "TYPE")));
        }

        [Fact]
        public void J9_CreatesADocument()
        {
            using var wms = new WmsPhone();
            wms.Send("tool Add document");
            // A new document is offered the next number and today's date in ISO form, and the list
            // later shows that date day first.
            Assert.Contains("editor: \"R-0013\"", wms.Text);
            Assert.Contains("date: " + DateTime.Today.ToString("yyyy-MM-dd"), wms.Text);
            // play_r.png opens the supplier list, where a partial name narrows to one match.
            wms.Tap("[play_r.png]");
            wms.Send($"type {wms.N("entry:")} Karp");
            Assert.Contains("[Karpaty Water]", wms.Text);
            wms.Send("tool Add document");

            Assert.Contains("Number R-0013 / Date " + DateTime.Today.ToString("dd.MM.yyyy") + " / Supplier Karpaty Water / Status NEW / Total 0.00", wms.Until(t => t.Contains("Number R-0013")));
            var content = wms.Doc("R-0013")["CONTENT"];
            // The supplier picked by name is stored by its code, and the new document starts as
            // NEW.
            Assert.Equal(("S02", "NEW"), (Server.Wms.Str(content, "SUPPLIER"), Server.Wms.Str(content, "STATUS")));
        }

        [Fact]
        public void J10_EditsADocumentAndSavesItAfterTheServersQuestion()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0012", "Edit");
            Assert.Contains("== Receipt R-0012 (ProcessEditPage) [<] [menu] ==", wms.Text);
            // A weak reference is kept so that, after saving, the test can check that the closed
            // page could be collected.
            var editPage = wms.Weak<ProcessEditPage>();
            // The total is shown with its editor off.
            Assert.Contains("editor: \"4134.9\" (off)", wms.Text);
            wms.Send($"type {wms.N("(Note)")} Gate 2");
            wms.Send($"toggle {wms.N("Urgent")}");
            wms.Send("tool Save document");
            // Save first asks the server's question, and only Yes goes on to save and return to
            // the list.
            Assert.Contains("Save receipt R-0012 from Dnipro Foods?", wms.Text);
            wms.Send("Yes");

            Assert.Contains("== Goods receipt (ProcessPage) [menu] ==", wms.Text);
            var content = wms.Doc("R-0012")["CONTENT"];
            Assert.Equal(("Gate 2", "true"), (Server.Wms.Str(content, "NOTE"), Server.Wms.Str(content, "URGENT")));
            // Marking the receipt urgent changes its row's strip colour in the list.
            Assert.Equal("#C62828", wms.Page<ProcessPage>().ViewModel.ProcessCollection[0].StripHexColor);
            Assert.True(wms.Collected(editPage), "the closed edit page is still held");
        }

        [Fact]
        public void J11_DeletesADocumentWithItsPositions()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0003", "Delete");
            wms.Send("Yes");
            wms.Until(t => !t.Contains("R-0003"));
            Assert.DoesNotContain("R-0003", wms.Text);
            // Deleting R-0003 drops the count to 9 and the total by 1125.0, from 5259.9 to 4134.9.
            Assert.Matches(@"Documents\n.*9\n.*Total\n.*4134.9\n", wms.Text);
            Assert.Null(wms.Doc("R-0003"));
            // The positions of document 1003 (R-0003) are removed along with it.
            Assert.DoesNotContain(wms.Store(d => d.Positions), p => Server.Wms.Str(p, "DOCUMENTID") == "1003");
        }

        [Fact]
        public void J12_AddsEditsAndDeletesPositions()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            wms.Send("tool Add position");
            wms.Tap("[play_r.png]");
            wms.Send($"type {wms.N("entry:")} oil");
            // Picking the product fills its price, 78, into the form.
            Assert.Contains("entry: \"78\"", wms.Text);
            wms.Send($"type {wms.N("Quantity") + 1} 2");
            wms.Send("tool Add position");
            // The line sum is 2 × 78.00 = 156.00.
            Assert.Contains("Product Sunflower oil 1 l / Quantity 2.000 / Price 78.00 / Sum 156.00\n", wms.Until(t => t.Contains("Sum 156.00\n")));

            wms.More("Quantity 2.000", "Edit");
            var editPage = wms.Weak<ItemEditPage>();
            wms.Send($"type {wms.N("Quantity") + 1} 3");
            wms.Send("tool Save");
            // Saving a quantity of 3 recomputes the sum as 3 × 78.00 = 234.00.
            Assert.Contains("Product Sunflower oil 1 l / Quantity 3.000 / Price 78.00 / Sum 234.00", wms.Until(t => t.Contains("Sum 234.00")));
            Assert.True(wms.Collected(editPage), "the closed edit page is still held");

            wms.More("Quantity 11.000", "Delete");
            wms.Send("Yes");
            Assert.DoesNotContain("Quantity 11.000", wms.Text);
            wms.Send("up");
            // The list total is 4134.90 + 234.00 for the new line − 603.90 for the deleted
            // quantity-11 line, giving 3765.00.
            Assert.Contains("Number R-0012 / Date 12.03.2025 / Supplier Dnipro Foods / Status NEW / Total 3765.00", wms.Text);
        }

        [Fact]
        public void J13_MultiEditsTheCheckedPositions()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // Multiple choice turns on check boxes, and the selection menu then acts only on the
            // two checked lines.
            wms.Send("tool Multiple choice");
            wms.Check("Quantity 12.000");
            wms.Check("Quantity 10.000");
            wms.Send("tool Selection menu");
            wms.Send("Set batch");
            Assert.Contains("1. Batch\n2. editor: (Batch)\n", wms.Text);
            wms.Send("type 2 B9");
            wms.Send("tool Save");

            // Until waits for both rows to show the new batch, and the count is checked again on
            // the text it returns.
            Assert.Equal(2, Regex.Matches(wms.Until(t => Regex.Matches(t, "Batch B9").Count == 2), "Batch B9").Count);
            // Order sorts the ids so the check does not depend on the order of the store.
            Assert.Equal(new[] { "5010", "5012" }, wms.Store(d => d.Positions.Where(p => Server.Wms.Str(p["CONTENT"], "BATCH") == "B9").Select(p => Server.Wms.Str(p, "ID")).Order()));
        }

        [Fact]
        public void J14_AutocompletesAFieldFromTheServersList()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0012", "Edit");
            wms.Tap("[Dnipro Foods]");
            // Tapping the supplier opens a list loaded from the server.
            Assert.Matches(@"Dnipro Foods\n.*\n.*Karpaty Water\n.*\n.*Lviv Bakery\n.*\n.*Old Mill\n", wms.Until(t => t.Contains("Old Mill")));
            // A barcode typed into the entry picks the matching supplier instead of a name.
            wms.Send($"type {wms.N("entry:")} 4820000000035");
            Assert.Contains("[Lviv Bakery]", wms.Text);

            wms.Tap("[Lviv Bakery]");
            wms.Until(t => t.Contains("Old Mill"));
            // The last supplier is refused: the list page stays open and the reason shows as a
            // toast.
            wms.Tap("Old Mill");
            Assert.Contains("(NewAutoCompletePage)", wms.Text);
            Assert.Contains("[toast] Old Mill no longer delivers.", wms.Phone.Output.ToString());
        }

        [Fact]
        public void J26_RowsShowTheServersColoursDescriptionsAndHighlights()
        {
            using var wms = new WmsPhone();
            var rows = wms.Page<ProcessPage>().ViewModel.ProcessCollection;
            Assert.Equal(("#1565C0", "#C62828"), (rows[0].StripHexColor, rows[1].StripHexColor));
            // The description is HTML with bold captions, one caption and value per field, joined
            // by line breaks.
            Assert.Equal("<b>Number</b> R-0012<br><b>Date</b> 12.03.2025<br><b>Supplier</b> Dnipro Foods<br><b>Status</b> NEW<br><b>Total</b> 4134.90", rows[0].Description);

            wms.Send("type 2 R-0001");
            wms.Send("done 2");
            Assert.Equal("R-0001", Numbers(wms)[0]);
            Assert.Equal(("R-0001", Color.MediumAquamarine, "#2E7D32"), (rows[0].QrCode, rows[0].BackgroundColor, rows[0].StripHexColor));

            wms.Menu("Stock count");
            var count = wms.Page<ProcessPage>().ViewModel.ProcessCollection[0];
            // GetFieldByRowAndColumn(1, 1) gives the cell as HTML, while the screen shows it as
            // plain text.
            Assert.Equal(("#F9A825", "<b>Counted by</b> Taras Melnyk"), (count.StripHexColor, count.GetFieldByRowAndColumn(1, 1)));
            Assert.Matches(@"Number I-0002\n.*Zone Zone B \(drinks\)\n.*Started 11.03.2025 08:00\n.*Counted by Taras Melnyk", wms.Text);
        }

        /// <summary>
        /// Collects document numbers in the order they appear on the screen, for order-sensitive
        /// checks.
        /// </summary>
        static string[] Numbers(WmsPhone wms) => Regex.Matches(wms.Text, @"Number ([A-Z]+-\d+)").Select(m => m.Groups[1].Value).ToArray();
    }
}

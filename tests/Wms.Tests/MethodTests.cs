/*
 * Runs server methods from the warehouse app, on one document or row through its menu and on
 * several checked rows through multiple choice and the selection menu. It then checks the server's
 * question, the refreshed totals, the stored data and the toasts. Batch reads a position's batch
 * field from the server's data. Toasted waits for a toast and then reports whether it appeared.
 * RunOnChecked runs the whole multiple-choice sequence and returns the screen after the method is
 * picked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WmsStandard.Model;
using Xunit;
using static Server.Wms;

namespace Wms.Tests
{
    /// <summary>The server's methods on one row and on many: the jobs typed on the screen, then their confirmations, conditions and checks.</summary>
    public class MethodTests
    {
        static string Batch(WmsPhone wms, string id) => wms.Store(d => Str(d.Positions.Single(p => Str(p, "ID") == id)["CONTENT"], "BATCH"));

        static bool Toasted(WmsPhone wms, string text)
        {
            // Until's result is ignored. The output is checked again after the wait, so the method
            // returns false if the toast never came.
            wms.Until(_ => wms.Phone.Output.ToString().Contains("[toast] " + text));
            return wms.Phone.Output.ToString().Contains("[toast] " + text);
        }

        /// <summary>Turns multiple choice on, checks the rows, opens the selection menu (which offers the methods shown) and picks the method.</summary>
        static string RunOnChecked(WmsPhone wms, string offered, string method, params string[] rows)
        {
            wms.Send("tool Multiple choice");
            foreach (var row in rows)
                wms.Check(row);
            // The menu must offer the expected buttons before the method is picked. The screen
            // returned holds the question the method raises.
            Assert.Contains(offered, wms.Send("tool Selection menu"));
            return wms.Send(method);
        }

        [Fact]
        public void J18_RunsAMethodOnADocumentAndOnAPositionAfterTheServersQuestion()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            wms.More("Quantity 12.000", "Clear batch");
            Assert.Contains("-- alert: Clear batch B1 of Rice 1 kg?", wms.Text);
            wms.Send("Yes");
            // The test waits for the document sum the refreshed screen shows. Only then is the
            // stored batch read, and it must be empty.
            wms.Until(t => t.Contains("Sum 738.00\n"));
            Assert.Equal("", Batch(wms, "5012"));

            wms.Send("up");
            wms.More("Number R-0012", "Post");
            Assert.Contains("-- alert: Post receipt R-0012 from Dnipro Foods for 4134.90?", wms.Text);
            wms.Send("Yes");
            Assert.Contains("Number R-0012 / Date 12.03.2025 / Supplier Dnipro Foods / Status POSTED", wms.Until(t => t.Contains("Foods / Status POSTED")));
            // Posting also marks the document read-only in the server's data.
            Assert.True(wms.Doc("R-0012")["ISREADONLY"].GetValue<bool>());
            Assert.True(Toasted(wms, "Receipt R-0012 is posted."));
        }

        [Fact]
        public void J19_RunsAMethodOnTheCheckedDocumentsAndPositions()
        {
            using var wms = new WmsPhone();
            Assert.Contains("-- alert: Post 2 receipts?", RunOnChecked(wms, "[Post] [Cancel]", "Post", "Number R-0011", "Number R-0010"));
            wms.Send("Yes");
            wms.Until(t => t.Contains("Lviv Bakery / Status POSTED"));
            // Only the two checked receipts are posted, and the unchecked one stays NEW.
            Assert.Equal(new[] { "NEW", "POSTED", "POSTED" }, new[] { "R-0012", "R-0011", "R-0010" }.Select(n => Str(wms.Doc(n)["CONTENT"], "STATUS")));
            Assert.True(Toasted(wms, "Posted: 2."));
            Thread.Sleep(600);

            wms.Tap("Number R-0012");
            Assert.Contains("-- alert: Clear the batch of 2 lines?", RunOnChecked(wms, "[Set batch] [Clear batch] [Cancel]", "Clear batch", "Quantity 12.000", "Quantity 10.000"));
            wms.Send("Yes");
            wms.Until(t => t.Contains("Sum 780.00\n"));
            // The two checked positions lose their batch, while the unchecked one keeps B0.
            Assert.Equal(("", "B0", ""), (Batch(wms, "5012"), Batch(wms, "5011"), Batch(wms, "5010")));
        }

        [Fact]
        public void AnsweringNoOrCheckingARowOfAReadOnlyDocumentChangesNothing()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0012", "Post");
            wms.Send("No");
            // Answering No sends no method call to the server.
            Assert.Equal(0, wms.Calls("WMS.CALLPROCESSMETHOD"));
            Thread.Sleep(600);
            // No to the selection menu's question leaves the rows openable.
            Assert.Contains("-- alert: Post 1 receipts?", RunOnChecked(wms, "[Post] [Cancel]", "Post", "Number R-0012"));
            wms.Send("No");
            wms.Send("tool Multiple choice");
            Thread.Sleep(600);
            Assert.Contains("(ItemsPage)", wms.Tap("Number R-0012"));
            wms.Send("up");

            // The number is typed into element 5 and the entry is finished, which filters the
            // list. The wait ends once R-0012 is gone.
            wms.Send("type 5 R-0001");
            wms.Send("done 5");
            wms.Until(t => !t.Contains("R-0012"));
            wms.Tap("Number R-0001");
            // The checked row is refused as read-only, so the app asks to run for all rows. Both
            // Yes answers still end in the server's read-only alert.
            Assert.Contains("-- alert: Nothing is selected. Run for all rows?", RunOnChecked(wms, "[Clear batch]", "Clear batch", "Product Buckwheat 1 kg"));
            Assert.True(Toasted(wms, "The document is read-only."));
            wms.Send("Yes");
            Assert.Contains("-- alert: Clear the batch of 2 lines?", wms.Text);
            wms.Send("Yes");
            Assert.Contains("  The document is read-only.\n  [OK]", wms.Until(t => t.Contains("read-only")));
        }
    }
}

/*
 * Checks the rules the jobs rest on. The position form checks number entry and required fields
 * before any save call. Confirmation dialogs can stop a save or a delete. CellarAggregator
 * computes cellar aggregates from the rows an items page has loaded. The last test also calls the
 * aggregator directly with hand-made rules over the page's own view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard.Tools;
using WmsStandard.Model;
using WmsStandard.Tools;
using WmsStandard.View;
using WmsStandard.ViewModel;
using Xunit;
using static Server.Wms;

namespace Wms.Tests
{
    /// <summary>The rules the jobs rest on: the form's field checks, confirmations, the cellar.</summary>
    public class RuleTests
    {
        [Fact]
        public void TheFormKeepsNumbersInShapeAndAsksForRequiredFieldsBeforeTheServer()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            wms.Send("tool Add position");
            var quantity = wms.N("Quantity") + 1;
            // 12.345 is taken, while 12.3456 and 123456 are refused, so the entry keeps 12.345.
            wms.Send($"type {quantity} 12.345");
            wms.Send($"type {quantity} 12.3456");
            wms.Send($"type {quantity} 123456");
            Assert.Contains($"{quantity}. entry: \"12.345\"", wms.Text);
            wms.Send("tool Add position");
            Assert.Contains("Fill in the field \"Product\"", wms.Text);
            // The missing product is reported on the phone, and no position save reaches the
            // server.
            Assert.Equal(0, wms.Calls("WMS.SAVEDOCUMENTPOSITION"));

            wms.Send("ok");
            wms.Send("up");
            wms.Send("up");
            wms.More("Number R-0012", "Edit");
            // Choosing the supplier triggers one server check of the field value, after which the
            // field still shows the same supplier.
            wms.Tap("[Dnipro Foods]", 1);
            wms.Until(_ => wms.Calls("WMS.CHECKPROCESSFIELDVALUE") == 1);
            Assert.Contains("[Dnipro Foods]", wms.Send(null));
        }

        [Fact]
        public void ConfirmationsCanStopASaveOrADelete()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0012", "Edit");
            wms.Send($"type {wms.N("(Note)")} Gate 2");
            wms.Send("tool Save document");
            wms.Send("No");
            Assert.Contains("(ProcessEditPage)", wms.Text);
            // Answering No leaves the stored note empty, so nothing was saved.
            Assert.Equal("", Str(wms.Doc("R-0012")["CONTENT"], "NOTE"));
            wms.Send("up");

            wms.More("Number R-0011", "Delete");
            wms.Send("No");
            // No on the delete keeps the document on the server.
            Assert.NotNull(wms.Doc("R-0011"));
        }

        [Fact]
        public void TheCellarAggregatesTheLoadedRowsByTheirValueType()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // The first page's cellar shows 10 lines, quantity 75, sum 3957.0 and largest sum 780.
            Assert.Matches(@"Lines\n.*10\n.*Quantity\n.*75\n.*Sum\n.*3957.0\n.*Largest sum\n.*780\n", wms.Text);
            var rows = wms.Page<ItemsPage>().ViewModel.ItemCollection.Cast<ICellarItem>().ToList();
            var rules = new List<CellarRule>
            {
                new() { Text = "Least", AggregationFuction = (int)AggregationFuction.Minimum, Field = "qty" },
                new() { Text = "Mean", AggregationFuction = (int)AggregationFuction.Average, Field = "SUM" },
                new() { Text = "First batch", AggregationFuction = (int)AggregationFuction.Minimum, Field = "BATCH" },
                new() { Text = "All batches", AggregationFuction = (int)AggregationFuction.Summ, Field = "BATCH" },
            };
            // The minimum quantity is 3, and the mean SUM is 3957.0 / 10 = 395.7. The minimum over
            // the text field BATCH is B1. Summing that text field gives no entry, so four rules
            // return three pairs.
            Assert.Equal(new[] { ("Least", "3"), ("Mean", "395.7"), ("First batch", "B1") }, CellarAggregator.GetCellarText(rules, rows));

            wms.Send("up");
            wms.Menu("Stock count");
            wms.Tap("Number I-0001");
            Assert.Matches(@"Counted\n.*158\n", wms.Text);
            rows = wms.Page<ItemsPage>().ViewModel.ItemCollection.Cast<ICellarItem>().ToList();
            rules[1].Field = "QTY";
            // The tab's two rows total 158, a mean of 79.
            Assert.Equal(("Mean", "79"), CellarAggregator.GetCellarText(rules, rows).ElementAt(1));
            rows.Insert(0, new ItemViewModel { Content = new() { ["QTY"] = null } });
            // The inserted row with a null quantity counts toward the mean: 158 / 3 = 52.67, shown
            // as 52.
            Assert.Equal(("Mean", "52"), CellarAggregator.GetCellarText(rules, rows).ElementAt(1));
        }
    }
}

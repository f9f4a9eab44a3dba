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
    /// <summary>The rules the jobs rest on: field types and checks, confirmations, paging, the hierarchy of positions, the cellar.</summary>
    public class RuleTests
    {
        static ObservableDictionary<string, object> Content(params (string Key, object Value)[] values)
        {
            var content = new ObservableDictionary<string, object>();
            foreach (var (key, value) in values)
                content[key] = value;
            return content;
        }

        static Item Line(string parent, string type, params (string, object)[] values) =>
            new() { Id = "0", DocumentId = "1012", Type = type, ProcessType = "RECEIPT", ParentItemId = parent, Content = Content(values) };

        [Fact]
        public async Task TheServerChecksEachFieldByItsTypeAndStoresItsOwnForm()
        {
            using var wms = new WmsPhone();
            var receipt = await WebRequestsService.SaveDocument(new Process
            {
                Type = "RECEIPT", Content = Content(("NUMBER", "R-0003"), ("DATE", DateTime.MinValue), ("SUPPLIER", "S09"), ("NOTE", new string('x', 41))),
            });
            Assert.Equal("Number R-0003 is taken.\nDate is required.\nSupplier: there is no S09.\nNote is longer than 40 characters.", receipt.ErrorMessage);
            Assert.Equal("Quantity takes up to 5 digits and 3 after the point.\nPrice must be a number.",
                (await WebRequestsService.SaveDocumentPosition(Line(null, "LINE", ("PRODUCT", "P100"), ("QTY", "1.2345"), ("PRICE", "abc")))).ErrorMessage);
            Assert.Equal("Quantity must be from 0.001 to 10000.", (await WebRequestsService.SaveDocumentPosition(Line(null, "LINE", ("PRODUCT", "P100"), ("QTY", "0")))).ErrorMessage);
            Assert.Equal("Reason: there is no LOST.", (await WebRequestsService.SaveDocumentPosition(new Item
            {
                Id = "0", DocumentId = "2001", Type = "DAMAGED", ProcessType = "INVENTORY", Content = Content(("PRODUCT", "P100"), ("QTY", 1), ("REASON", new[] { "WET", "LOST" })),
            })).ErrorMessage);
            Assert.Equal("Old Mill no longer delivers.", (await WebRequestsService.CheckProcessFieldValue(new Process { Id = "1012", Type = "RECEIPT", Content = Content(("SUPPLIER", "S04")) }, "SUPPLIER")).ErrorMessage);

            Assert.True((await WebRequestsService.SaveDocument(new Process
            {
                Type = "RECEIPT", Content = Content(("NUMBER", "R-0100"), ("DATE", new DateTime(2025, 5, 1, 13, 45, 0)), ("SUPPLIER", "s01"), ("URGENT", "1"), ("STATUS", "POSTED"), ("TOTAL", 99)),
            })).Success);
            var stored = wms.Doc("R-0100");
            Assert.Equal("{\"NUMBER\":\"R-0100\",\"DATE\":\"2025-05-01T00:00:00\",\"SUPPLIER\":\"S01\",\"STATUS\":\"NEW\",\"URGENT\":true,\"NOTE\":\"\"}", stored["CONTENT"].ToJsonString());
            Assert.Equal("Dnipro Foods", Str(stored["AUTOCOMPLETECONTENT"], "SUPPLIER"));
            Assert.True((await WebRequestsService.SaveDocumentPosition(Line(null, "LINE", ("PRODUCT", "P102"), ("QTY", "2,5"), ("PRICE", "24"), ("SUM", 1)))).Success);
            var line = wms.Store(d => d.Positions.Last());
            Assert.Equal("{\"PRODUCT\":\"P102\",\"QTY\":2.500,\"PRICE\":24.00,\"BATCH\":\"\"}", line["CONTENT"].ToJsonString());

            var check = await WebRequestsService.CheckItemFieldValue(Line(null, "LINE", ("PRODUCT", "P103"), ("QTY", "2"), ("PRICE", 0), ("SUM", 0)), "PRODUCT");
            Assert.Equal((32.4, 64.8), (Convert.ToDouble(check.Item.Content["PRICE"]), Convert.ToDouble(check.Item.Content["SUM"])));
        }

        [Fact]
        public void TheFormKeepsNumbersInShapeAndAsksForRequiredFieldsBeforeTheServer()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            wms.Send("tool Add position");
            var quantity = wms.N("Quantity") + 1;
            wms.Send($"type {quantity} 12.345");
            wms.Send($"type {quantity} 12.3456");
            wms.Send($"type {quantity} 123456");
            Assert.Contains($"{quantity}. entry: \"12.345\"", wms.Text);
            wms.Send("tool Add position");
            Assert.Contains("Fill in the field \"Product\"", wms.Text);
            Assert.Equal(0, wms.Calls("WMS.SAVEDOCUMENTPOSITION"));

            wms.Send("ok");
            wms.Send("up");
            wms.Send("up");
            wms.More("Number R-0012", "Edit");
            wms.Tap("[Dnipro Foods]", 1);
            wms.Until(_ => wms.Calls("WMS.CHECKPROCESSFIELDVALUE") == 1);
            Assert.Contains("[Dnipro Foods]", wms.Send(null));
        }

        [Fact]
        public void ConfirmationsCanStopASaveOrADeleteAndReadOnlyDocumentsStay()
        {
            using var wms = new WmsPhone();
            wms.More("Number R-0012", "Edit");
            wms.Send($"type {wms.N("(Note)")} Gate 2");
            wms.Send("tool Save document");
            wms.Send("No");
            Assert.Contains("(ProcessEditPage)", wms.Text);
            Assert.Equal("", Str(wms.Doc("R-0012")["CONTENT"], "NOTE"));
            wms.Send("up");

            wms.More("Number R-0011", "Delete");
            wms.Send("No");
            Assert.NotNull(wms.Doc("R-0011"));

            wms.Send("type 5 R-0002");
            wms.Send("done 5");
            wms.Until(t => !t.Contains("R-0012"));
            wms.More("Number R-0002", "Delete");
            wms.Send("Yes");
            Assert.Contains("The document is read-only.", wms.Until(t => t.Contains("read-only")));
            Assert.NotNull(wms.Doc("R-0002"));
        }

        [Fact]
        public async Task ListsPageByTimeNewestFirstAndRereadOneRow()
        {
            using var wms = new WmsPhone();
            var first = await WebRequestsService.GetDocumentsList(new ProcessRetrieveParams { ProcessTypeCode = "RECEIPT", SearchDateTime = DateTime.Now, Direction = 1 });
            Assert.Equal(("R-0012", "R-0003", true, 12, 2, "Loaded"), (first.ProcessesList[0].QrCode, first.ProcessesList[9].QrCode, first.HasMoreData, first.TotalProcessCount, first.RemainProcessCount, first.LoadTitle));
            var newer = await WebRequestsService.GetDocumentsList(new ProcessRetrieveParams { ProcessTypeCode = "RECEIPT", SearchDateTime = first.ProcessesList[1].TimeStamp, Direction = 0 });
            Assert.Equal(("R-0012", 2), (Assert.Single(newer.ProcessesList).QrCode, newer.RemainProcessCount));
            var older = await WebRequestsService.GetDocumentsList(new ProcessRetrieveParams { ProcessTypeCode = "RECEIPT", SearchDateTime = first.ProcessesList[9].TimeStamp, Direction = 1 });
            Assert.Equal(new[] { "R-0002", "R-0001" }, older.ProcessesList.Select(p => p.QrCode));
            Assert.Equal((false, 0), (older.HasMoreData, older.RemainProcessCount));
            var one = await WebRequestsService.GetDocumentsList(new ProcessRetrieveParams { ProcessTypeCode = "RECEIPT", DocumentId = "1005" });
            Assert.Equal("R-0005", Assert.Single(one.ProcessesList).QrCode);
        }

        [Fact]
        public async Task ChildPositionsHangUnderTheirParentAndGoWithIt()
        {
            using var wms = new WmsPhone();
            ProcessItemRetrieveParams Of(string type, string parent) => new()
            {
                ProcessTypeCode = "RECEIPT", ProcessPositionTypeCode = type, DocumentId = "1012", ParentItemId = parent, SearchDateTime = DateTime.Now, Direction = 1,
            };
            var lines = (await WebRequestsService.GetDocumentPositions(Of("LINE", null))).ProcessPositionsList;
            Assert.All(lines, l => Assert.True(l.HasChildren));
            Assert.Empty((await WebRequestsService.GetDocumentPositions(Of("SERIAL", null))).ProcessPositionsList);
            var serials = (await WebRequestsService.GetDocumentPositions(Of("SERIAL", "5012"))).ProcessPositionsList;
            Assert.Equal(new[] { "SN-0002", "SN-0001" }, serials.Select(s => s.QrCode));
            Assert.False(serials[0].HasChildren);

            Assert.Equal("The parent position is missing.", (await WebRequestsService.SaveDocumentPosition(Line(null, "SERIAL", ("SERIALNO", "SN-9")))).ErrorMessage);
            Assert.Equal("The parent position is missing.", (await WebRequestsService.SaveDocumentPosition(Line("5017", "SERIAL", ("SERIALNO", "SN-9")))).ErrorMessage);
            Assert.Equal("Serial number SN-0001 is taken.", (await WebRequestsService.SaveDocumentPosition(Line("5011", "SERIAL", ("SERIALNO", "SN-0001")))).ErrorMessage);

            Assert.True((await WebRequestsService.DeleteDocumentPosition(new Item { Id = "5012", DocumentId = "1012", Type = "LINE", ProcessType = "RECEIPT" })).Success);
            Assert.DoesNotContain(wms.Store(d => d.Positions), p => new[] { "5012", "5017", "5018" }.Contains(Str(p, "ID")));
        }

        [Fact]
        public void TheCellarAggregatesTheLoadedRowsByTheirValueType()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            Assert.Matches(@"Lines\n.*10\n.*Quantity\n.*75\n.*Sum\n.*3957.0\n.*Largest sum\n.*780\n", wms.Text);
            var rows = wms.Page<ItemsPage>().ViewModel.ItemCollection.Cast<ICellarItem>().ToList();
            var rules = new List<CellarRule>
            {
                new() { Text = "Least", AggregationFuction = (int)AggregationFuction.Minimum, Field = "qty" },
                new() { Text = "Mean", AggregationFuction = (int)AggregationFuction.Average, Field = "SUM" },
                new() { Text = "First batch", AggregationFuction = (int)AggregationFuction.Minimum, Field = "BATCH" },
                new() { Text = "All batches", AggregationFuction = (int)AggregationFuction.Summ, Field = "BATCH" },
            };
            Assert.Equal(new[] { ("Least", "3"), ("Mean", "395.7"), ("First batch", "B1") }, CellarAggregator.GetCellarText(rules, rows));

            wms.Send("up");
            wms.Menu("Stock count");
            wms.Tap("Number I-0001");
            Assert.Matches(@"Counted\n.*158\n", wms.Text);
            rows = wms.Page<ItemsPage>().ViewModel.ItemCollection.Cast<ICellarItem>().ToList();
            rules[1].Field = "QTY";
            Assert.Equal(("Mean", "79"), CellarAggregator.GetCellarText(rules, rows).ElementAt(1));
        }
    }
}

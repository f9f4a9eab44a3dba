/*
 * Exercises scanning, attachments and printing on the console phone against the in-process server.
 * Scan types a code into the scan entry and completes it. Seen waits until a text shows on the
 * screen or in the phone's output lines, where toasts, refusals and device actions are written.
 * The printing tests provide the printer side themselves, either a loopback TCP listener or a
 * paired Bluetooth device, and reset the static settings and pickers they set in finally blocks.
 * Png builds the image that the text-recognition test attaches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Plugin.Bluetooth;
using WmsStandard.Helpers;
using WmsStandard.View;
using Xamarin.Forms;
using Xunit;
using static Server.Wms;
using ZplSettings = Common.ZplPrinting.Helpers.Settings;

namespace Wms.Tests
{
    /// <summary>Scanning into lists and forms, attachments and printing, on the console screen against the in-process server.</summary>
    public class ScanPrintTests
    {
        /// <summary>The scan entry as a keyboard-wedge scanner fills it: the code, then Enter.</summary>
        static string Scan(WmsPhone wms, string code)
        {
            wms.Send($"type {wms.N("entry")} {code}");
            // Returns the screen after completion so callers can assert on it.
            return wms.Send($"done {wms.N("entry")}");
        }

        /// <summary>What the screen and its output lines (toasts, refusals, devices) show once the text is among them.</summary>
        static string Seen(WmsPhone wms, string text) => wms.Until(t => (t + wms.Phone.Output).Contains(text)) + wms.Phone.Output;

        [Fact]
        public void J15_AScannedDocumentCodeOpensItsPositions()
        {
            using var wms = new WmsPhone();
            Scan(wms, "R-0005");
            Assert.Contains("== Receipt R-0005 (ItemsPage) [<] [menu] ==", wms.Until(t => t.Contains("(ItemsPage)")));
            // Exactly one DOCUMENTSCANQR call resolves the code to the document.
            Assert.Equal(1, wms.Calls("WMS.DOCUMENTSCANQR"));
        }

        [Fact]
        public void J16_ScannedCodesOpenAPositionsChildrenAndAddSerials()
        {
            using var wms = new WmsPhone();
            wms.Tap("Number R-0012");
            // On a positions page a line code opens that position's children, and a serial code
            // scanned there then adds a child under it.
            Scan(wms, "L-5012");
            Assert.Contains("== Rice 1 kg (ItemsPage)", wms.Until(t => t.Contains("Rice 1 kg (ItemsPage)")));
            Scan(wms, "SN-0009");
            wms.Until(t => t.Contains("Serial number SN-0009"));
            // The scanned serial is stored as the new position's QR code and serial number, under
            // parent 5012.
            Assert.Equal(("5012", "SN-0009"), wms.Store(d => d.Positions.Where(p => Str(p, "QRCODE") == "SN-0009").Select(p => (Str(p, "ParentItemId"), Str(p["CONTENT"], "SERIALNO"))).Single()));
        }

        [Fact]
        public void J17_TheCameraAndTheBuiltInScannerFillAFormsFieldsByPrefix()
        {
            using var wms = new WmsPhone();
            // The integrated scanner's intent, which the activity listens for from its start; the scanner itself stays off for now.
            (Common.CoreStandard.Helpers.Settings.ScanIntentAction, Common.CoreStandard.Helpers.Settings.ScanIntentStringExtra) = ("com.scanner.ACTION_DECODE", "decode_data");
            // As in a new process: the scanner's relay subscribes anew (the phone clears the last one's subscriptions).
            typeof(ProviderToScanningPage).GetField("_pageId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Guid.Empty);
            // Restarting after the reset lets the relay subscribe with the intent settings set
            // above.
            wms.Start();
            wms.Menu("Shipping");
            wms.Tap("barcode_light.png");
            Assert.Contains("(camera)", wms.Text);
            wms.Send("scan SH-0001");
            Assert.Contains("== Shipment SH-0001 (ProcessEditPage)", wms.Until(t => t.Contains("(ProcessEditPage)")));

            // With ScannerInDevice still off, this scan on the form leaves the customer unfilled.
            Assert.DoesNotContain("City Market", wms.Send("scan C02"));
            Common.CoreStandard.Helpers.Settings.ScannerInDevice = true;
            wms.Send("scan C02");
            Assert.Contains("[City Market]", wms.Until(t => t.Contains("City Market")));
            // The N: prefix routes the rest of the code into the number field.
            Assert.Contains("editor: \"SH-0042\"", wms.Send("scan N:SH-0042"));
            wms.Send("scan 999");
            // A code that matches no prefix or value is refused with a toast and changes no field.
            Assert.Contains("[toast] No value for the code 999", wms.Phone.Output.ToString());
            Assert.DoesNotContain("City Market", wms.Text);
            // The form takes scans again once it is back from the customers' list (navigation stays locked half a second after a push).
            wms.Tap("[play_r.png]");
            System.Threading.Thread.Sleep(600);
            wms.Send("up");
            wms.Send("scan C02");
            Assert.Contains("[City Market]", wms.Until(t => t.Contains("City Market")));
        }

        [Fact]
        public void J20_AttachesAPhotoAFileAndReadTextThenOpensThem()
        {
            using var wms = new WmsPhone();
            var photo = Path.Combine(wms.Phone.Home, "label.png");
            // The picked photo carries the text that recognition is expected to return.
            File.WriteAllBytes(photo, Png("Pallet 7, dock 3"));
            Plugin.FilePicker.CrossFilePicker.PickedPath = photo;
            Xamarin.Essentials.FilePicker.PickedFilePath = Path.Combine(wms.Phone.Home, "invoice.pdf");
            File.WriteAllText(Xamarin.Essentials.FilePicker.PickedFilePath, "%PDF-1.4");
            try
            {
                wms.More("Number R-0012", "Add photo");
                wms.More("Number R-0012", "Attach file");
                wms.More("Number R-0012", "Recognize text");
                wms.Until(_ => wms.Phone.Output.ToString().Contains("Photo recognized"));
                Assert.Contains("[toast] Photo uploaded", wms.Phone.Output.ToString());
                Assert.Contains("[toast] File attached", wms.Phone.Output.ToString());
                // Recognition writes the text it read into the document's note.
                Assert.Equal("Pallet 7, dock 3", Str(wms.Doc("R-0012")["CONTENT"], "NOTE"));

                wms.More("Number R-0012", "View attachments");
                var page = wms.Until(t => t.Contains("(TaskDocumentationPage)"));
                // All three attachments list the same uploader.
                Assert.Equal(3, page.Split('\n').Count(l => l.Contains("Olena Kovalenko")));
                wms.Tap("invoice.pdf");
                wms.Until(_ => wms.Phone.Output.ToString().Contains("[open] "));
                // The opened path lies in the cache, with the file name prefixed by digits.
                Assert.Matches(@"\[open\] .*cache/\d+_invoice\.pdf", wms.Phone.Output.ToString());
            }
            finally
            {
                // The picker paths are static, so they are cleared even when an assertion fails.
                Plugin.FilePicker.CrossFilePicker.PickedPath = Xamarin.Essentials.FilePicker.PickedFilePath = null;
            }
        }

        [Fact]
        public async Task J21_PrintsAMethodsLabelOnTheNetworkPrinter()
        {
            using var wms = new WmsPhone();
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            var printer = new TcpListener(IPAddress.Loopback, 0);
            printer.Start();
            try
            {
                (ZplSettings.CustomPrintType, WmsStandard.Helpers.Settings.PrintType, ZplSettings.PrintAddress) = (true, "SR", "127.0.0.1:" + ((IPEndPoint)printer.LocalEndpoint).Port);
                var received = Task.Run(async () =>
                {
                    using var bytes = new MemoryStream();
                    // Connections are accepted until the gathered bytes end with ^XZ, so a label
                    // sent over several connections is still collected whole.
                    while (!Encoding.UTF8.GetString(bytes.ToArray()).EndsWith("^XZ"))
                    {
                        using var client = await printer.AcceptTcpClientAsync();
                        await client.GetStream().CopyToAsync(bytes);
                    }
                    return bytes.ToArray();
                });
                wms.More("Number R-0012", "Print label");
                // WaitAsync bounds the wait at ten seconds, so a missing label fails the test
                // instead of hanging it.
                var sent = await received.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.EndsWith("^FDReceipt R-0012^FS^FO30,80^A0N,30,30^FDDnipro Foods^FS^FO30,120^BCN,80^FDR-0012^FS^XZ", Encoding.UTF8.GetString(sent));
                wms.Until(_ => wms.Phone.Output.ToString().Contains("sent to the printer"));
                // The toast names the document by its id, 1012, not by its number.
                Assert.Contains("[toast] 1012 sent to the printer", wms.Phone.Output.ToString());

                // A Bluetooth printer's cached connection does not take the network printer's label.
                ZplSettings.BtConnection = LinkOS.Plugin.ConnectionBuilder.Current.Build("AC:3F:A4:00:11:22");
                var again = Task.Run(async () =>
                {
                    using var bytes = new MemoryStream();
                    // This reader stops at the first connection that delivers any bytes.
                    while (bytes.Length == 0)
                    {
                        using var client = await printer.AcceptTcpClientAsync();
                        await client.GetStream().CopyToAsync(bytes);
                    }
                    return bytes.ToArray();
                });
                wms.More("Number R-0012", "Print label");
                Assert.EndsWith("^FDR-0012^FS^XZ", Encoding.UTF8.GetString(await again.WaitAsync(TimeSpan.FromSeconds(10))));
            }
            finally
            {
                printer.Stop();
                // The cached Bluetooth connection is static and is reset for later tests.
                ZplSettings.BtConnection = null;
            }
        }

        [Fact]
        public void J22_LocalPrintShowsEachLabelAndPrintsIt()
        {
            using var wms = new WmsPhone();
            // The label files are placed in the server's store, where the print page finds them by
            // name.
            wms.Phone.Server.Store.Files["label1.html"] = Encoding.UTF8.GetBytes("<p>R-0012</p>");
            wms.Phone.Server.Store.Files["label2.html"] = Encoding.UTF8.GetBytes("<p>R-0011</p>");
            // The labels a save returns on the other head (UWP, print type LP) reach the list page this way.
            wms.Screen.Invoke(() => MessagingCenter.Send(new List<string> { "label1.html", "label2.html" }, "ProcessPreviousPage" + wms.Page<ProcessPage>().ViewModel.Type));
            wms.Until(t => t.Contains("label1.html"));
            wms.Tap("[Print]");
            // Print hands the cached copy of the first label to the printer output.
            Assert.Matches(@"\[print\] .*cache/label1\.html", wms.Phone.Output.ToString());
            wms.Send("tool Back");
            // Going back shows the next label in the list.
            Assert.Contains("label2.html", wms.Until(t => t.Contains("label2.html")));
        }

        [Fact]
        public void ScanRoutingLocatesOpensCollectsAddsOrRefuses()
        {
            using var wms = new WmsPhone();
            Scan(wms, "R-0001");
            // Scanning a document code on the list brings that row to the top with the highlight
            // background.
            Assert.Equal(("R-0001", Color.MediumAquamarine), wms.Page<ProcessPage>().ViewModel.ProcessCollection.Select(r => (r.QrCode, r.BackgroundColor)).First());
            wms.Tap("Number R-0001");
            Scan(wms, "X-1");
            // R-0001 is posted, so a scan into its positions is refused as read-only.
            Assert.Contains("The document is read-only.", Seen(wms, "read-only"));
            wms.Send("ok");
            wms.Send("up");

            Scan(wms, "4820000000011");
            // A product barcode filters the list to the documents that hold that product, and all
            // four of them are loaded.
            Assert.Equal(new[] { "R-0012", "R-0009", "R-0006", "R-0003" }, Numbers(wms.Until(t => !t.Contains("R-0011"))));
            Assert.Contains("Loaded 4/4", wms.Text);
            Scan(wms, "4820000001025");
            // A second product barcode replaces the filter rather than narrowing it, since R-0001
            // was not among the first four.
            Assert.Equal(new[] { "R-0012", "R-0003", "R-0001" }, Numbers(wms.Until(t => !t.Contains("R-0009"))));

            Scan(wms, "R-0099");
            // An unknown document code creates a NEW document with that code, listed first, and
            // scanning it again opens its positions.
            Assert.Equal("R-0099", Numbers(wms.Until(t => t.Contains("R-0099")))[0]);
            Assert.Equal(("R-0099", "NEW"), (Str(wms.Doc("R-0099"), "QRCODE"), Str(wms.Doc("R-0099")["CONTENT"], "STATUS")));
            Scan(wms, "R-0099");
            Assert.Contains("== Receipt R-0099 (ItemsPage)", wms.Until(t => t.Contains("(ItemsPage)")));
            wms.Send("up");

            Scan(wms, "4820000000042");
            // A product that no document holds is refused with a message.
            Assert.Contains("Nothing here holds Old Mill.", Seen(wms, "Old Mill"));
        }

        [Fact]
        public void J21_PrintsAMethodsLabelOnTheBluetoothPrinterThePrintingTabFound()
        {
            using var wms = new WmsPhone();
            // The paired-device list is static, so it is cleared in finally.
            CrossBluetooth.PairedDevices.Add(new PairedPrinter("AC:3F:A4:00:11:22"));
            try
            {
                wms.Menu("Settings");
                // tap 2 opens the printing tab.
                wms.Send("tap 2");
                wms.Send($"toggle {wms.N("[ ] Set")}");
                wms.Tap("[By printer name]");
                wms.Tap("Bluetooth");
                wms.Send("tool Bluetooth");
                wms.Send("up");
                wms.More("Number R-0012", "Print label");
                Assert.Contains("[toast] 1012 sent to the printer", Seen(wms, "sent to the printer"));
                // The label sent to the paired device ends up in a file in the personal folder
                // named after that device.
                Assert.EndsWith("^FDReceipt R-0012^FS^FO30,80^A0N,30,30^FDDnipro Foods^FS^FO30,120^BCN,80^FDR-0012^FS^XZ",
                    File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "printer-AC:3F:A4:00:11:22.out")));
            }
            finally
            {
                CrossBluetooth.PairedDevices.Clear();
                (ZplSettings.BtConnection, ZplSettings.ActiveBlueToothDevice) = (null, null);
            }
        }

        /// <summary>
        /// Same number extraction as in JobTests, but over a given text, such as what Until
        /// returns.
        /// </summary>
        static string[] Numbers(string text) => System.Text.RegularExpressions.Regex.Matches(text, @"Number ([A-Z]+-\d+)").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>A one-pixel PNG whose tEXt chunk carries the text (its CRCs are not checked by the reader).</summary>
        static byte[] Png(string text)
        {
            // Each chunk is its length with the bytes reversed, giving big-endian order where
            // BitConverter yields little-endian, then the type, the data, and four zero bytes in
            // the CRC slot.
            byte[] chunk(string type, byte[] data) => BitConverter.GetBytes(data.Length).Reverse().Concat(Encoding.ASCII.GetBytes(type)).Concat(data).Concat(new byte[4]).ToArray();
            // After the signature come the header chunk, a tEXt chunk holding a Latin-1 keyword, a
            // zero byte and the text as PNG defines it, and the end chunk.
            return new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }.Concat(chunk("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0 }))
                .Concat(chunk("tEXt", Encoding.Latin1.GetBytes("Comment\0" + text))).Concat(chunk("IEND", new byte[0])).ToArray();
        }
    }
}

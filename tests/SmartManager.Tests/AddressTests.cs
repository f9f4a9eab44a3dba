/*
 * Drives the server-address pages through the console screen against the in-process server, and
 * checks each result both in Settings and in the toasts that phone.Output captured. Each test gets
 * a new Phone, so Settings start with the one current address it set up. Client certificates and
 * gateway key files are issued by the server's certification section and written into Home. The
 * app receives them through the static file-picker path, which each test clears again.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Server;
using Xamarin.Forms;
using Xunit;
using Picker = Plugin.CustomFilePicker.CrossFilePicker;

namespace SmartManager.Tests
{
    /// <summary>The server addresses (C4): the auto-config link, editing and choosing, client certificates, the secure connection.</summary>
    public class AddressTests
    {
        [Fact]
        public void An_auto_config_link_adds_the_address_and_the_address_page_edits_and_chooses_one()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            var port = new Uri(phone.Server.BaseUrl).Port;

            screen.Send($"open smartmanager.2020.itconfig://localhost:{port}/");

            Assert.Contains("[toast] Successfully connected", phone.Output.ToString());
            Assert.Equal($"http://localhost:{port}/", Settings.Url);
            screen.Tap("tab: Web service address");
            Assert.Matches(@"localhost\n.*localhost:\d+/\n.*✓", screen.Text);
            // Row 1 is the address the Phone set up, so after retitling it and connecting,
            // Settings.Url is BaseUrl again and the check mark sits on it.
            screen.Send($"row {screen.N("list")} 1");
            screen.Type("Title", "Main");
            screen.Tap("[Connect]");

            Assert.Equal(phone.Server.BaseUrl, Settings.Url);
            Assert.Matches(@"Main\n.*127\.0\.0\.1:\d+\n.*✓", screen.Text);
        }

        [Fact]
        public void An_address_that_does_not_answer_is_not_taken()
        {
            using var phone = new Phone();
            var screen = phone.Start();

            screen.Send("open smartmanager.2020.itconfigs://127.0.0.1:9/");

            // The failed attempt leaves the current address unchanged and adds no entry, so Urls
            // still holds only the Phone's one address.
            Assert.Contains("[toast] Unable to connect to the server https://127.0.0.1:9/", phone.Output.ToString());
            Assert.Equal(phone.Server.BaseUrl, Settings.Url);
            Assert.Single(Settings.Urls);
        }

        [Fact]
        public void A_client_certificate_is_kept_for_the_address_once_its_password_opens_it()
        {
            using var phone = new Phone();
            var pfx = Path.Combine(phone.Home, "olena.pfx");
            // The server exports the user's certificate as PKCS#12 under the password cert1. It is
            // written into Home, which Dispose deletes.
            File.WriteAllBytes(pfx, phone.Server.Store.Section<Certification>("certification").Issue(phone.Server.Store.UserByLogin("OLENA")).Export(X509ContentType.Pkcs12, "cert1"));
            var screen = phone.Start();
            screen.Tap("tab: Web service address");
            screen.Send($"row {screen.N("list")} 1");
            screen.Send($"tap {screen.N("Client certificate") + 1}");
            // PickedPath is static, so the finally block clears it even when a step throws, and
            // later tests are not handed this file.
            Picker.PickedPath = pfx;
            try
            {
                screen.Tap("[Choose]");
                // A wrong password comes first, and leaving the page then reports that no
                // connection was made. Choosing again with cert1 is what the final checks rest on.
                screen.Send("wrong");
                screen.Send("tool Back");
                Assert.Contains("[toast] Unable to connect to the server", phone.Output.ToString());
                screen.Tap("[Choose]");
                screen.Send("cert1");
            }
            finally { Picker.PickedPath = null; }

            screen.Send("tool Back");

            Assert.Contains("[toast] Successfully connected", phone.Output.ToString());
            Assert.True(Settings.UseClientCertificate);
            // The storage finds the certificate by the address it was chosen for and holds only
            // the file name, not the Home path.
            Assert.Equal("olena.pfx", DependencyService.Get<IClientCertificateStorage>().FindCertificateForService(phone.Server.BaseUrl).FileName);
        }

        [Fact]
        public void A_secure_connection_set_up_on_its_page_becomes_the_address_in_use_and_opens_there_again()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            var port = new Uri(phone.Server.BaseUrl).Port;
            var key = Path.Combine(phone.Home, "olena.key");
            File.WriteAllText(key, phone.Server.Store.Section<Certification>("certification").KeyFile(phone.Server.Store.UserByLogin("OLENA"), "key1"));
            screen.Tap("tab: Web service address");
            screen.Send("tool Secure gateway");
            screen.Send($"type {screen.N("(Title)")} Office");
            screen.Send($"type {screen.N("(Secure gateway port)")} {port}");
            screen.Send($"type {screen.N("(Web service address)")} http://intranet.example/ws/webservice.asmx");
            screen.Send($"pick {screen.N("Certification centre")} Test CA");
            Picker.PickedPath = key;
            try { screen.Tap("[Choose]"); }
            finally { Picker.PickedPath = null; }
            // The gateway host is still empty, so Connect is refused with a toast.
            screen.Tap("[Connect]");
            Assert.Contains("[toast] Secure gateway not specified", phone.Output.ToString());

            screen.Send($"type {screen.N("(Secure gateway)")} 127.0.0.1");
            // The port field is found by its current quoted value. 80a makes it non-numeric, so
            // the next Connect must end in a port toast and not in a crash or a lingering loading
            // mark.
            screen.Send($"type {screen.N($"\"{port}\"")} 80a");
            screen.Tap("[Connect]");
            Assert.Contains("[toast] Secure gateway port\n", phone.Output.ToString());
            Assert.DoesNotMatch(@"\[(crash|loading)\]", phone.Output.ToString());
            screen.Send($"type {screen.N("\"80a\"")} {port}");
            screen.Tap("[Connect]");

            Assert.Equal($"http://localhost:{port}/ws/webservice.asmx", Settings.Url);
            Assert.True(Settings.IsSecureConnection);
            Assert.Matches(@"Office\n.*localhost:\d+/ws/webservice\.asmx\n.*✓", screen.Text);
            screen.Open("Office");
            Assert.Matches(@"entry: ""127\.0\.0\.1""(.|\n)*Test CA \{(.|\n)*olena\.key", screen.Text);
        }
    }
}

using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.ViewModel;
using EUSignStandardCommon.Model;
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

            Assert.Contains("[toast] Unable to connect to the server https://127.0.0.1:9/", phone.Output.ToString());
            Assert.Equal(phone.Server.BaseUrl, Settings.Url);
            Assert.Single(Settings.Urls);
        }

        [Fact]
        public void A_client_certificate_is_kept_for_the_address_once_its_password_opens_it()
        {
            using var phone = new Phone();
            var pfx = Path.Combine(phone.Home, "olena.pfx");
            File.WriteAllBytes(pfx, phone.Server.Store.Section<Certification>("certification").Issue(phone.Server.Store.UserByLogin("OLENA")).Export(X509ContentType.Pkcs12, "cert1"));
            var screen = phone.Start();
            screen.Tap("tab: Web service address");
            screen.Send($"row {screen.N("list")} 1");
            screen.Send($"tap {screen.N("Client certificate") + 1}");
            Picker.PickedPath = pfx;
            try
            {
                screen.Tap("[Choose]");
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
            Assert.Equal("olena.pfx", DependencyService.Get<IClientCertificateStorage>().FindCertificateForService(phone.Server.BaseUrl).FileName);
        }

        [Fact]
        public void A_secure_connection_through_the_gateway_becomes_the_address_in_use()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            var port = new Uri(phone.Server.BaseUrl).Port;
            var key = phone.Server.Store.Section<Certification>("certification").KeyFile(phone.Server.Store.UserByLogin("OLENA"), "key1");
            SecureConnectionViewModel model = null;
            bool connect()
            {
                Task<bool> connected = null;
                screen.Invoke(() => connected = model.Connect());
                return connected.Result;
            }
            screen.Invoke(() => model = new SecureConnectionViewModel
            {
                Title = "Office", GatewayPort = port.ToString(), WebServiceUrl = "http://intranet.example/ws/webservice.asmx",
                CertificationCenter = new KCC { Names = new[] { "Test CA" } }, Key = new PrivateKey { Name = "olena.key", KeyData = System.Text.Encoding.UTF8.GetBytes(key) },
            });
            Assert.False(connect());
            Assert.Contains("[toast] Secure gateway not specified", phone.Output.ToString());

            model.GatewayAddress = "127.0.0.1";

            Assert.True(connect());
            Assert.Equal($"http://localhost:{port}/ws/webservice.asmx", Settings.Url);
            Assert.True(Settings.IsSecureConnection);
            Assert.Equal(("Office", port), (Settings.WebServiceURL.Title, Settings.WebServiceURL.GatewayPort));
        }
    }
}

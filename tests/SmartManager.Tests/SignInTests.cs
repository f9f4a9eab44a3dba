/*
 * Checks each way of signing in from the sign-in page, together with the toasts shown for missing
 * or wrong input. The ways are a password, a one-time password by e-mail or SMS, a key file,
 * mobile ID at a phone operator, and a signature type that first needs its own account sign-in.
 * CoreKit adds Start, which launches the app in English, and SignInAnew, which empties the push
 * service cache before signing in. Outcomes are read from the toast output, the page title,
 * Settings and the requests the in-process server logged.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Common.CoreStandard.Helpers;
using Server;
using SignalR.Core.Services;
using SmartManager.Droid;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Picker = Plugin.CustomFilePicker.CrossFilePicker;

namespace SmartManager.Tests
{
    /// <summary>
    /// Holds the start-up helpers shared by the sign-in and session tests.
    /// </summary>
    static class CoreKit
    {
        /// <summary>Starts SmartManager on a phone set to English: the sign-in page.</summary>
        public static ConsoleScreen Start(this Phone phone)
        {
            // The culture is set before Launch so that the pages show the English texts the tests
            // match.
            Settings.Culture = "en";
            return phone.Launch(typeof(MainActivity).Assembly);
        }

        /// <summary>Signs in on a fresh start, also without the push connection an earlier test's app left in SignalR.Core's cache.</summary>
        public static ConsoleScreen SignInAnew(this Phone phone)
        {
            ((IDictionary)typeof(SignalServices).GetField("ServicesCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            return phone.SignIn();
        }
    }

    /// <summary>The core's sign-in jobs (C1-C3) from SmartManager's sign-in page.</summary>
    public class SignInTests
    {
        [Fact]
        public void Signs_in_with_a_password_and_the_ticket_rides_on_every_call_after()
        {
            using var phone = new Phone();
            phone.SignInAnew();

            var ticket = Settings.Ticket;
            // The ticket kept in Settings must map, in the server's store, to a session of the
            // signed-in login.
            Assert.Equal("OLENA", phone.Server.Store.SessionOf(ticket).User.Login);
            Assert.True(SpinWait.SpinUntil(() => phone.Server.Hub.Subscribers("1").Any(), 10000), "AuthenticationComplete starts the push connection");
            // Only calls after AUTH.LOGIN can carry the ticket. SkipWhile drops everything before
            // the login, and Skip(1) drops the login call itself.
            var after = phone.Requests().SkipWhile(r => r.Method != "AUTH.LOGIN").Skip(1).ToList();
            Assert.Contains(after, r => r.Method == "SM.GETPROPERTIES");
            // File fetches and crash reports are left out. Every other call after sign-in must
            // carry the same ticket.
            Assert.All(after.Where(r => r.Method != "KCC.GETFILES" && r.Method != "CRASHREPORT.ADD"), r => Assert.Equal(ticket, r.Ticket));
        }

        [Fact]
        public void The_sign_in_page_reports_an_empty_field_a_wrong_password_and_an_unreachable_server()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            // The first tap has both fields empty. Toasts are read from the phone's output log,
            // not from the screen.
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] Login not specified", phone.Output.ToString());

            screen.Type("Login", "OLENA");
            screen.Type("Password", "wrong");
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] Wrong login or password.", phone.Output.ToString());

            // Settings.Url now points where no server answers, so the third attempt fails to
            // connect. The page stays on screen and no ticket is stored.
            Settings.Url = "http://127.0.0.1:9";
            screen.Type("Password", "olena1");
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] Unable to connect to the server", phone.Output.ToString());
            Assert.Contains("(LoginPage)", screen.Text);
            Assert.Null(Settings.Ticket);
        }

        [Fact]
        public void Signs_in_by_a_one_time_password_sent_by_e_mail_and_sets_a_first_password()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            // The e-mail icon opens the one-time password form. The address goes in element 1 and
            // the code in element 4.
            screen.Send($"tap {screen.N("email2.svg")}");
            screen.Send("type 1 maria@example.com");
            screen.Tap("[Send a password to the e-mail]");
            // The server keeps sent mail in the store's outbox. The code is the last word of the
            // single message there.
            var sent = phone.Server.Store.Section<List<Auth.Sent>>("outbox").Single();
            screen.Send("type 4 " + sent.Text.Split(' ').Last());
            screen.Tap("[Sign in]");
            Assert.Contains("Choose a password to sign in with next time.", screen.Text);

            // Text sent without a command answers the prompt for a first password.
            screen.Send("maria1");

            screen.Wait("(DocsListPage)");
            Assert.Equal("MARIA", Settings.UserLogin);
            Assert.Equal("maria1", phone.Server.Store.UserByLogin("MARIA").Password);
        }

        [Fact]
        public void A_one_time_password_needs_a_phone_and_the_code_sent()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            // Asking for an SMS without a number is refused first. After that, a wrong code keeps
            // the alternative sign-in page open.
            screen.Send($"tap {screen.N("sms.svg")}");
            screen.Tap("[Get a password by SMS]");
            Assert.Contains("[toast] Enter your phone number", phone.Output.ToString());

            screen.Send("type 1 +380 50 111-22-33");
            screen.Tap("[Get a password by SMS]");
            screen.Send("type 4 000000");
            screen.Tap("[Sign in]");

            Assert.Contains("[toast] The password is wrong.", phone.Output.ToString());
            Assert.Contains("(AltLoginPage)", screen.Text);
        }

        [Fact]
        public void Signs_in_with_a_signature_key_file()
        {
            using var phone = new Phone();
            var key = Path.Combine(phone.Home, "olena.key");
            // The store's certification section builds a key file for the user, protected by key1,
            // and it is written to the phone's home folder for the picker.
            File.WriteAllText(key, phone.Server.Store.Section<Certification>("certification").KeyFile(phone.Server.Store.UserByLogin("OLENA"), "key1"));
            var screen = phone.Start();
            screen.Send($"tap {screen.N("signature.svg")}");
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] Certificate not specified", phone.Output.ToString());
            // The centre is picked before the key. The try/finally clears the static picker path
            // even if the tap throws.
            screen.Send($"pick {screen.N("picker Certification centre")} Test CA");
            Picker.PickedPath = key;
            try { screen.Tap("[Choose]"); }
            finally { Picker.PickedPath = null; }
            // The key password goes into the element after [Choose]. A wrong password makes the
            // key unreadable, and the page shows a toast.
            screen.Type("[Choose]", "wrong");
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] The key cannot be read", phone.Output.ToString());

            screen.Type("[Choose]", "key1");
            screen.Tap("[Sign in]");

            screen.Wait("(DocsListPage)");
            Assert.Equal("OLENA", Settings.UserLogin);
            // Key sign-in goes through the alternative login method, whose parameters must hold
            // TYPE 5.
            Assert.Contains(phone.Requests(), r => r.Method == "AUTH.LOGINALTERNATIVE" && r.Params.Contains("\"TYPE\":5"));
        }

        [Fact]
        public void Signs_in_by_mobile_id_of_the_phone_at_its_operator()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Send($"tap {screen.N("signature.svg")}");
            screen.Send($"pick {screen.N("picker Signature type")} Mobile ID");
            screen.Send($"pick {screen.N("picker Operator")} kyivstar");
            // N matches a line's text, so the number entry is found first by its placeholder and
            // later by the number typed into it. The first number is refused and the second is
            // accepted.
            screen.Send($"type {screen.N("380****")} 380671112233");
            screen.Tap("[Sign in]");
            Assert.Contains("[toast] Check that the phone number is correct", phone.Output.ToString());

            screen.Send($"type {screen.N("380671112233")} 380501112233");
            screen.Tap("[Sign in]");

            screen.Wait("(DocsListPage)");
            Assert.Equal("OLENA", Settings.UserLogin);
        }

        [Fact]
        public void Signs_in_with_a_DepositSign_key_after_signing_in_to_the_account()
        {
            using var phone = new Phone();
            var screen = phone.Start();
            screen.Send($"tap {screen.N("signature.svg")}");
            screen.Send($"pick {screen.N("picker Signature type")} DepositSign");
            // Picking this signature type first opens a separate account page, and only afterwards
            // the key sign-in page.
            Assert.Contains("(DepositSignAuthPage)", screen.Text);
            screen.Tap("[Continue]");
            Assert.Contains("[toast] Enter the DepositSign login and password", phone.Output.ToString());
            screen.Send("type 1 olena@example.com");
            screen.Send("type 2 wrong");
            screen.Tap("[Continue]");
            Assert.Contains("[toast] Failed to sign in to DepositSign", phone.Output.ToString());
            screen.Send("type 2 cloud1");
            screen.Tap("[Continue]");
            // After the account sign-in, the signature page shows the key owner's details. Wait
            // returns the screen once that page is up.
            Assert.Contains("Olena Kovalenko / Kovalenko and Partners / Director", screen.Wait("(SignatureLoginPage)").Text);

            screen.Send($"type {screen.N("(Password)")} key1");
            screen.Tap("[Sign in]");

            screen.Wait("(DocsListPage)");
            Assert.Equal("OLENA", Settings.UserLogin);
            // A non-empty token shows that the account sign-in was kept in Settings.
            Assert.NotEmpty(Settings.DepositSignToken);
        }
    }
}

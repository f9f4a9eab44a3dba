using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.WebService;
using Xamarin.Forms;
using Xunit;

namespace Core.Tests
{
    public class LoginHelperTests
    {
        readonly List<string> _said = new();

        void listen(string message) => MessagingCenter.Subscribe<ApplicationBase>(this, message, sender => _said.Add(message));

        [Fact]
        public async Task Signing_in_sets_the_session_and_says_so()
        {
            using var phone = TestActivity.Start();
            listen("AuthenticationComplete");

            var info = await LoginHelper.Login("olena", "olena1", false);

            Assert.True(info.Success);
            Assert.Equal(("OLENA", "1", "Olena Kovalenko"), (Settings.UserLogin, Settings.UserId, Settings.UserName));
            Assert.Equal("OLENA", phone.Server.Store.SessionOf(Settings.Ticket).User.Login);
            Assert.Equal(new[] { "AuthenticationComplete" }, _said);
        }

        [Fact]
        public async Task A_wrong_password_gives_the_servers_reason_and_no_session()
        {
            using var phone = TestActivity.Start();
            listen("AuthenticationComplete");

            var info = await LoginHelper.Login("olena", "wrong", false);

            Assert.False(info.Success);
            Assert.Equal("Wrong login or password.", info.FailReason);
            Assert.Null(Settings.Ticket);
            Assert.Empty(_said);
        }

        [Fact]
        public async Task Signing_out_ends_the_ticket_and_forgets_the_session_and_the_account()
        {
            using var phone = TestActivity.Start();
            await LoginHelper.Login("olena", "olena1", true);
            var ticket = Settings.Ticket;
            listen("UserLogout");

            LoginHelper.Logout();

            Assert.Equal(new[] { "UserLogout" }, _said);
            Assert.Equal((null, null, false), (Settings.Ticket, Settings.UserLogin, Settings.RememberMe));
            Assert.Null(DependencyService.Get<IUtility>().FindAccountForService(Settings.Url));
            Assert.True(SpinWait.SpinUntil(() => phone.Server.Store.SessionOf(ticket) == null, 5000));
        }
    }
}

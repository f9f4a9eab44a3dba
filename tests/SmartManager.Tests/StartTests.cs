/*
 * Launches the app without signing in and checks that the sign-in page comes first. It also checks
 * that, for an empty payload, the Android application gives a hidden notification with a default
 * title.
 */
using SmartManager.Droid;
using Xunit;

namespace SmartManager.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheSignInPageWhenAServerIsSet()
        {
            using var phone = new Phone();
            var screen = phone.Launch(typeof(MainActivity).Assembly);
            Assert.Contains("== Sign in (LoginPage) ==", screen.Text);
            Assert.Contains("[Sign in]", screen.Text);

            var notification = ((MainApplication)Android.App.Application.Context).GetNotificationParameters(new Common.CoreStandard.Interfaces.NotificationPayload());
            Assert.Equal("New notification", notification.Title);
            Assert.False(notification.Visible);
        }
    }
}

using System;
using System.IO;
using Common.CoreStandard.Helpers;
using Xunit;

namespace Core.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Settings_are_kept_in_the_data_folder_but_the_ticket_is_not()
        {
            using var phone = new Phone();
            Settings.Culture = "uk";
            Settings.RememberMe = true;
            Settings.Ticket = "in-memory-ticket";

            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("other").FullName);
            Assert.Equal((null, false), (Settings.Urls.Find(u => u.IsCurrent)?.FullWebServiceUrl, Settings.RememberMe));
            Environment.SetEnvironmentVariable("HOME", phone.Home);

            Assert.Equal(("uk", true, phone.Server.BaseUrl), (Settings.Culture, Settings.RememberMe, Settings.Url));
            Assert.Equal(phone.Server.BaseUrl, Settings.Urls.Find(u => u.IsCurrent).FullWebServiceUrl);
            Assert.DoesNotContain("in-memory-ticket", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "preferences.json")));
        }
    }
}

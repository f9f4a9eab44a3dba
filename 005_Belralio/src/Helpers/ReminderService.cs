using System.Threading.Tasks;
using Belralio.Repository;
using Plugin.LocalNotifications;

namespace Belralio.Helpers
{
    /// <summary>
    /// Brings the device's reminder notifications in line with the user's reminders on the server.
    /// </summary>
    public static class ReminderService
    {
        /// <summary>
        /// Fetches the reminders and cancels the notifications of the disabled ones.
        /// </summary>
        public static async Task SyncReminders()
        {
            var reminders = await RemindersRepository.GetReminders();
            if (reminders?.DisabledReminders == null)
                return;
            foreach (var reminder in reminders.DisabledReminders)
                CrossLocalNotifications.Current.Cancel(reminder.Id);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using Belralio.Model;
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
        /// Fetches the reminders, schedules a notification for each active one (its minutes before its start) and cancels those of the disabled ones.
        /// </summary>
        public static async Task SyncReminders()
        {
            var reminders = await RemindersRepository.GetReminders();
            foreach (var reminder in reminders?.ActiveReminders ?? new List<Reminder>())
                CrossLocalNotifications.Current.Show(reminder.Name, reminder.Description, reminder.Id, reminder.Start.AddMinutes(-reminder.MinutesBefore));
            foreach (var reminder in reminders?.DisabledReminders ?? new List<Reminder>())
                CrossLocalNotifications.Current.Cancel(reminder.Id);
        }
    }
}

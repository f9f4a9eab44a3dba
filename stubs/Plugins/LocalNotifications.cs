// Stand-in for Plugin.LocalNotifications (the device's notification tray): a notification shown is printed as a line and kept until cancelled.
using System;
using System.Collections.Concurrent;

namespace Plugin.LocalNotifications
{
    public class CrossLocalNotifications
    {
        public static CrossLocalNotifications Current { get; } = new CrossLocalNotifications();

        public ConcurrentDictionary<int, string> Scheduled { get; } = new ConcurrentDictionary<int, string>();

        public void Show(string title, string body, int id, DateTime notifyTime)
        {
            Scheduled[id] = $"{notifyTime:yyyy-MM-dd HH:mm} {title}: {body}";
            Console.WriteLine($"[notification {id}] {Scheduled[id]}");
        }

        public void Cancel(int id)
        {
            if (Scheduled.TryRemove(id, out _))
                Console.WriteLine($"[notification {id}] cancelled");
        }
    }
}

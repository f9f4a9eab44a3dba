// Stand-in for Plugin.LocalNotifications: the app shows none through it, so cancelling finds nothing to take down.
namespace Plugin.LocalNotifications
{
    public class CrossLocalNotifications
    {
        public static CrossLocalNotifications Current { get; } = new CrossLocalNotifications();

        public void Cancel(int id) { }
    }
}

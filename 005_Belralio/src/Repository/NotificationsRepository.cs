/*
 * Fetches pages of notifications for one follower at a given time, with an uppercased follower
 * code. The two methods differ only in the remote method name. The previous variant's name ends in
 * PREV, not PREVIOUS as in the hub methods, so the strings cannot be swapped between files.
 */
using System;
using System.Threading.Tasks;
using Common.CoreStandard;
using Belralio.Model;

namespace Belralio.Repository
{
    public static class NotificationsRepository
    {
        public static Task<NotificationsRequestResult> GetNextNotifications(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<NotificationsRequestResult>("EVENTS.NOTIFICATIONS.GET.NEXT",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }

        public static Task<NotificationsRequestResult> GetPreviousNotifications(string channelFollower, DateTime time)
        {
            return WebServiceHelper.Execute<NotificationsRequestResult>("EVENTS.NOTIFICATIONS.GET.PREV",
                new
                {
                    TIME = time,
                    FOLLOWER = (channelFollower?.ToUpper()),
                });
        }    
    }
}

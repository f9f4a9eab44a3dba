/*
 * Android application base for the heads. OnCreate sends any exception that reaches Android
 * unhandled to CrashReportHelper, and OnPushReceived turns a push payload into a system
 * notification. The overridable GetNotificationParameters picks the title, message and icon and
 * decides whether anything is shown. The notification is posted under the payload's Id, so a later
 * push with the same Id replaces the earlier one in the tray.
 */
using System;
using Android.App;
using Android.Runtime;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;

namespace Common.CoreDroid
{
    /// <summary>
    /// The apps' Android application: reports crashes and turns the pushes of NotificationSenderId into notifications.
    /// </summary>
    public abstract class MainApplicationBase : Android.App.Application
    {
        protected MainApplicationBase(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        protected string NotificationSenderId { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => CrashReportHelper.SendReport(e.Exception);
        }

        public virtual NotificationParameters GetNotificationParameters(NotificationPayload notificationPayload)
        {
            // The default copies the payload's texts and leaves Icon at 0 and Visible true; an
            // override can set an icon or hide a push.
            return new NotificationParameters { Title = notificationPayload.Title, Message = notificationPayload.Message };
        }

        /// <summary>
        /// A push arrived: it becomes a notification, shown only when Visible.
        /// </summary>
        public void OnPushReceived(NotificationPayload notificationPayload)
        {
            var parameters = GetNotificationParameters(notificationPayload);
            if (!parameters.Visible)
                return;
            var notification = new Notification.Builder(this).SetContentTitle(parameters.Title).SetContentText(parameters.Message).SetSmallIcon(parameters.Icon).Build();
            ((NotificationManager)GetSystemService(NotificationService)).Notify(notificationPayload.Id, notification);
        }
    }
}

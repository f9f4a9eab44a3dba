using System;
using Android.Runtime;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Xamarin.Forms.Platform.Android;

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
            return new NotificationParameters { Title = notificationPayload.Title, Message = notificationPayload.Message };
        }

        /// <summary>
        /// A push arrived: it becomes a notification, which this phone shows as a line on the screen, and only when Visible.
        /// </summary>
        public void OnPushReceived(NotificationPayload notificationPayload)
        {
            var parameters = GetNotificationParameters(notificationPayload);
            if (parameters.Visible)
                ConsoleScreen.Current?.Print("[notification] " + parameters.Title + ": " + parameters.Message);
        }
    }
}

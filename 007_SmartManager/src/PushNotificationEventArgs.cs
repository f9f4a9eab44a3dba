/*
 * Carries the payload dictionary of a push notification to subscribers of the app's
 * PushNotificationReceived event.
 */
using System;
using System.Collections.Generic;

namespace SmartManager
{
    public class PushNotificationEventArgs : EventArgs
    {
        public Dictionary<string, object> Additional { get; set; }

        public PushNotificationEventArgs()
        {
        }

        public PushNotificationEventArgs(Dictionary<string, object> additional)
        {
            Additional = additional;
        }
    }
}

/*
 * Settings for one push notification: its texts, icon resource id, colour, activity type, and
 * Visible, which defaults to shown.
 */
using System;
using Android.Graphics;

namespace Common.CoreDroid
{
    public class NotificationParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public int Icon { get; set; }
        public Color Color { get; set; }
        public Type ActivityType { get; set; }
        public bool Visible { get; set; } = true;
    }
}

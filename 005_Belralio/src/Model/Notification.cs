/*
 * Notification read from JSON. It exposes TimeStamp as Time for ITimeEntity, gives an icon URL
 * with a placeholder fallback, and has a command that broadcasts the notification itself.
 */
using System;
using Common.CoreStandard;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Belralio.Model
{
    public class Notification : ITimeEntity
    {
        private Xamarin.Forms.Command _openNotificationCommand;

        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("CONTENT")]
        public string Description { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        /// <summary>
        /// JsonIgnore keeps the computed URL out of serialization; an empty or null Icon yields
        /// "profile.png".
        /// </summary>
        [JsonIgnore]
        public string IconUrl => !string.IsNullOrEmpty(Icon) ? Icon.GetContentFileUrl() : "profile.png";

        [JsonProperty("HEADER")]
        public string Header { get; set; }

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Mirrors TimeStamp; JsonIgnore keeps the value from being written twice.
        /// </summary>
        [JsonIgnore]
        public DateTime Time => TimeStamp;

        /// <summary>
        /// PARAMS stays a raw string and is not parsed here.
        /// </summary>
        [JsonProperty("PARAMS")]
        public string Parameters { get; set; }

        /// <summary>
        /// Built once on first access. It sends "OpenNotification" with this notification as the
        /// sender, so subscribers receive the whole object.
        /// </summary>
        public Command OpenNotificationCommand => _openNotificationCommand ??
                                                  (_openNotificationCommand = new Command(() => { MessagingCenter.Send(this, "OpenNotification"); }));
    }
}

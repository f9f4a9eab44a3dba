using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.CoreStandard.Interfaces
{
    /// <summary>
    /// How the notification reached the app. OnReceive is another name for OnReceived.
    /// </summary>
    public enum NotificationInteractionType
    {
        Touch,
        Action,
        OnReceived,
        OnReceive = OnReceived
    }

    /// <summary>
    /// A push message as the server sends it: the text and the loose payload.
    /// </summary>
    public class IncomingPushNotificationEventArgs
    {
        [JsonProperty("MESSAGE")]
        public string Message { get; set; }

        [JsonProperty("PAYLOAD")]
        public Dictionary<string, object> Payload { get; set; }
    }

    public class NotificationPayload
    {
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("ACTION")]
        public string Action { get; set; }

        [JsonProperty("TITLE")]
        public string Title { get; set; }

        [JsonProperty("MESSAGE")]
        public string Message { get; set; }

        [JsonProperty("PAYLOAD")]
        public Dictionary<string, object> Payload { get; set; }

        [JsonIgnore]
        public NotificationInteractionType NotificationInteractionType { get; set; }
    }
}

/*
 * Full details of a single hub, read from JSON. It implements IHub with the same JSON keys as Hub,
 * so either type can feed a HubViewModel. It adds hashtags and per-action mobile settings that the
 * list-level Hub lacks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belralio.Model
{
    public class HubDetails : Common.CoreStandard.Model.RequestResult, IHub
    {
        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("CONTEXT")]
        public string Context { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        /// <summary>
        /// Each outer key maps to its own name-to-value map; the inner values stay as untyped
        /// objects from the JSON.
        /// </summary>
        [JsonProperty("MOBILEACTIONS")]
        public Dictionary<string, Dictionary<string, object>> MobileActions { get; set; }

        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        /// <summary>
        /// Plain hashtag strings, not HashTag objects with counts.
        /// </summary>
        [JsonProperty("HASHTAGS")]
        public List<string> HashTags { get; set; }

        [JsonProperty("ISFAVORITE")]
        public bool IsFavorite { get; set; }

        [JsonProperty("HASCOMMENT")]
        public bool HasComments { get; set; }

        [JsonProperty("ISREHUB")]
        public bool IsRehubed { get; set; }

        [JsonProperty("SOURCEHUBID")]
        public string SourceHubId { get; set; }

        [JsonProperty("SHOWQUOTE")]
        public bool ShowQuote { get; set; }

        /// <summary>
        /// Typed as the lighter Hub, not HubDetails, so the source carries no MobileActions or
        /// HashTags.
        /// </summary>
        [JsonProperty("SOURCE")]
        public Hub SourceHub { get; set; }

        [JsonProperty("HUBTYPE")]
        public string HubType { get; set; }

        [JsonProperty("FAVORITETIMESTAMP")]
        public DateTime FavoriteTimeStamp { get; set; }
    }
}

/*
 * One hub entry from a hub feed, mapped from JSON keys onto IHub so HubViewModel.SetHub can take
 * it. A rehub carries the original's id in SourceHubId and may embed the original as a nested Hub.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belralio.Model
{
    public class Hub : IHub
    {
        [JsonProperty("ID")]
        public string Id { get; set; }

        /// <summary>
        /// HubViewModelFactory compares this id across cached hubs to decide IsRehubed.
        /// </summary>
        [JsonProperty("SOURCEHUBID")]
        public string SourceHubId { get; set; }

        [JsonProperty("CONTEXT")]
        public string Context { get; set; }

        [JsonProperty("DESCRIPTION")]
        public string Description { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("COLOR")]
        public string AvatarColor { get; set; }

        [JsonProperty("CHANNELNAME")]
        public string ChannelName { get; set; }

        /// <summary>
        /// HubViewModelFactory compares this code with Settings.CurrentChannelCode.
        /// </summary>
        [JsonProperty("CHANNELCODE")]
        public string ChannelCode { get; set; }

        [JsonProperty("TIMESTAMP")]
        public DateTime TimeStamp { get; set; }

        [JsonProperty("FAVORITETIMESTAMP")]
        public DateTime FavoriteTimeStamp { get; set; }

        [JsonProperty("ISFAVORITE")]
        public bool IsFavorite { get; set; }

        [JsonProperty("HASCOMMENT")]
        public bool HasComments { get; set; }
           
        /// <summary>
        /// Read from ISREHUB, but HubViewModelFactory sets IsRehubed on the view model from its own
        /// cache scan.
        /// </summary>
        [JsonProperty("ISREHUB")]
        public bool IsRehubed { get; set; }

        [JsonProperty("SHOWQUOTE")]
        public bool ShowQuote { get; set; }

        /// <summary>
        /// Nested Hub of the same type, so a source may carry its own SOURCE in turn.
        /// </summary>
        [JsonProperty("SOURCE")]
        public Hub SourceHub { get; set; }

        [JsonProperty("HUBTYPE")]
        public string HubType { get; set; }
    }
}

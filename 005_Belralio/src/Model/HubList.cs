using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    /// <summary>
    /// A hub list read from JSON: name, info, icon, source, widget id, tags, and subscription and
    /// notification flags.
    /// </summary>
    public class HubList
    {
        /// <summary>
        /// Integer id, matching the int key of HubListViewModelFactory.
        /// </summary>
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("INFO")]
        public string Info { get; set; }

        [JsonProperty("ICON")]
        public string Icon { get; set; }

        [JsonProperty("SOURCE")]
        public string Source { get; set; }

        /// <summary>
        /// CWWID maps to ConfigurationWidgetId.
        /// </summary>
        [JsonProperty("CWWID")]
        public string ConfigurationWidgetId { get; set; }

        /// <summary>
        /// Tags are ListTag objects, each pairing a hashtag with a channel.
        /// </summary>
        [JsonProperty("TAGS")]
        public List<ListTag> Tags { get; set; }

        [JsonProperty("ISSUBSCRIPTED")]
        public bool IsSubscripted { get; set; }

        [JsonProperty("NOTIFY")]
        public bool IsNotificationSubscribed { get; set; }
    }

    /// <summary>
    /// Response wrapper whose LISTS array deserializes into HubList items.
    /// </summary>
    public class HubListsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("LISTS")]
        public List<HubList> Lists { get; set; }
    }
}

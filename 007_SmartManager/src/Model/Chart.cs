using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    /// <summary>
    /// An analytics chart (AnalyticsDetails VIEW); an element may open a nested chart or a task list.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Chart : RealmObject
    {
        [JsonProperty("DESCRIPTION")]
        public ChartDescription Description { get; set; }

        [JsonProperty("ELEMENTS")]
        public IList<ChartElement> Elements { get; }
    }

    [Preserve(AllMembers = true)]
    public class ChartDescription : RealmObject
    {
        /// <summary>
        /// "COLUMN" or "PIE".
        /// </summary>
        [JsonProperty("TYPE")]
        public string Type { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }
    }

    [Preserve(AllMembers = true)]
    public class ChartElement : RealmObject
    {
        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("VALUE")]
        public double Value { get; set; }

        /// <summary>
        /// Hex colour, optional.
        /// </summary>
        [JsonProperty("COLOR")]
        public string Color { get; set; }

        [JsonProperty("DETAILVIEW")]
        public Chart DetailView { get; set; }

        /// <summary>
        /// Ids of the tasks behind the element, for a "TASKS" result.
        /// </summary>
        [JsonProperty("KEYS")]
        public IList<int> Keys { get; }
    }
}

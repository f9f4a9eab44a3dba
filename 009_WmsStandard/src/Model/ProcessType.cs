/*
 * Describes one process kind as shown in the menu: identifier, name, properties, opening mode,
 * menu group, cellar rules, icon and per-key item properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ProcessType
    {
        [JsonProperty("ID")]
        public string Id { get; set; }
        [JsonProperty("NAME")]
        public string Name { get; set; }
        [JsonProperty("PROCESSPROPERTIES")]
        public ProcessProperties ProcessProperties { get; set; }
        [JsonProperty("OPENTYPE")]
        public int OpenType { get; set; }
        [JsonProperty("MENUGROUP")]
        public string MenuGroup { get; set; }
        [JsonProperty("CELLARRULELIST")]
        public List<CellarRule> CellarRuleList { get; set; }
        [JsonProperty("MENUIMAGE")]
        public string MenuImage { get; set; }

        /// <summary>
        /// DisplayName just mirrors Name.
        /// </summary>
        public string DisplayName => Name;

        /// <summary>
        /// A null, empty or whitespace MenuImage falls back to the bundled "sample_process.png";
        /// any other value is passed to GetContentFileUrl to build its address.
        /// </summary>
        public string IconName => string.IsNullOrWhiteSpace(MenuImage) ? "sample_process.png" : Common.CoreStandard.Helpers.Extensions.GetContentFileUrl(MenuImage);

        [JsonProperty("PROCESSITEMPROPERTIES")]
        public Dictionary<string, ProcessItemProperties> ProcessItemProperties { get; set; }
    }
}

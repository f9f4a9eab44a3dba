using Common.CoreStandard.Model;
using Belralio.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    /// <summary>
    /// Response from web service, if list of workflows (processtypes) is requested.
    /// </summary>
    /// <seealso cref="Common.CoreStandard.Model.RequestResult" />
    public class ProcessTypesRequestResult : RequestResult
    {
        /// <summary>
        /// Gets or sets the Types.
        /// </summary>
        /// <value>
        /// The Types.
        /// </value>
        [JsonProperty("PROCESSTYPES")]
        public List<ProcessType> Types { get; set; }

        /// <summary>
        /// Gets or sets the belralio properties.
        /// </summary>
        /// <value>
        /// The belralio properties.
        /// </value>
        [JsonProperty("HUBBERPROPERTIES")]
        public Belralio.Model.Properties BelralioProperties { get; set; }

        /// <summary>
        /// Barcode prefixes arrive with the workflow list, so they refresh whenever the process
        /// types are reloaded.
        /// </summary>
        [JsonProperty("BARPREFIXES")]
        public List<BarcodePrefix> BarcodePrefixes { get; set; }
    }
}

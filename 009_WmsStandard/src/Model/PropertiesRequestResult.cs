using Common.CoreStandard.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    /// <summary>
    /// Request result
    /// </summary>
    /// <seealso cref="Common.CoreStandard.Model.RequestResult" />
    public class PropertiesRequestResult : RequestResult
    {
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [JsonProperty("FIELDS")]
        public List<ContentField> Fields { get; set; }

        /// <summary>
        /// Gets or sets an indicator to reservation support.
        /// </summary>
        /// <value>
        /// true, if system allows position reservation.
        /// </value>
        [JsonProperty("CANRESERVE")]
        public bool CanReserve { get; set; }

        /// <summary>
        /// Gets or sets the information with respect of the rights to view.
        /// </summary>
        /// <value>
        /// The access parameters.
        /// </value>
        [JsonProperty("ACCESSPARAMS")]
        public AccessParams AccessParams { get; set; }

        /// <summary>
        /// Gets or sets the functions control.
        /// </summary>
        /// <value>
        /// The functions control.
        /// </value>
        [JsonProperty("METHODS")]
        public List<Method> Methods { get; set; }
    }
}

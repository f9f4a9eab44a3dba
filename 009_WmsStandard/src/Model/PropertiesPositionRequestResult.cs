using Common.CoreStandard.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WmsStandard.Model
{
    /// <summary>
    /// Shape of the response for a position's fields, together with the access rights and the
    /// methods the position offers.
    /// </summary>
    public class PropertiesPositionRequestResult : RequestResult
    {
        [JsonProperty("FIELDS")]
        public List<ContentField> Fields { get; set; }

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

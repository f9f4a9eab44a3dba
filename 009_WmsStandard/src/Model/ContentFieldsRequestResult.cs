/*
 * Request result carrying the content fields read from the CONTENTFIELDS JSON key.
 */
using System.Collections.Generic;
using Common.CoreStandard.Model;
using Newtonsoft.Json;

namespace WmsStandard.Model
{
    public class ContentFieldsRequestResult : RequestResult
    {
        [JsonProperty("CONTENTFIELDS")]
        public List<ContentField> ContentFields { get; set;}
    }
}

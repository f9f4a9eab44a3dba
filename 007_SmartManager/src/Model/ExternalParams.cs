/*
 * Realm-persisted external parameters read from JSON: a form initialization result, an external
 * source name and a list of business object keys. The key list is getter-only, so it is filled in
 * place rather than replaced.
 */
using Newtonsoft.Json;
using Realms;
using System.Collections.Generic;

namespace SmartManager.Model
{
    [Preserve(AllMembers = true)]
    public class ExternalParams : RealmObject
    {
        [Preserve]
        public ExternalParams() { }

        [JsonProperty("FORM")]
        [Preserve]
        public FormInitializationResult FormInitializationResult { get; set; }

        [JsonProperty("EXTERNALSOURCE")]
        [Preserve]
        public string ExternalSource { get; set; }

        [JsonProperty("BUSINESSOBJECTKEYS")]
        [Preserve]
        public IList<BusinessObjectKey> BusinessObjectKeys { get; }
    }
}

/*
 * Describes one attachment kind read from JSON and kept as a Realm object: its code, name and file
 * extensions text, plus a business object definition code and key.
 */
namespace SmartManager.Model
{
    [Realms.Preserve(AllMembers = true)]
    public class AttachmentType: Realms.RealmObject
    {
        [Newtonsoft.Json.JsonProperty("CODE")]
        public string Code { get; set; }
        [Newtonsoft.Json.JsonProperty("NAME")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("FILEEXTENSIONS")]
        public string FileExtensions { get; set; }
        [Newtonsoft.Json.JsonProperty("BUSINESSOBJECTDEFINITIONCODE")]
        public string BusinessObjectDefinitionCode { get; set; }
        [Newtonsoft.Json.JsonProperty("BUSINESSOBJECTKEY")]
        public int BusinessObjectKey { get; set; }
    }
}

/*
 * Realm-persisted analytics entry deserialized from JSON, whose upper-case keys map to Id, Name,
 * FolderId and FilterDialog. Unlike Folders, it declares no primary key, and FolderAnalytic holds
 * these entries in its Analytics list.
 */
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model.Analytic
{
    [Preserve(AllMembers = true)]
    public class Analitycs : RealmObject
    {
        [WovenProperty]
        [Preserve]
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("NAME")]
        [Preserve]
        [WovenProperty]
        public string Name { get; set; }

        [JsonProperty("FOLDERID")]
        [Preserve]
        [WovenProperty]
        public string FolderId { get; set; }

        [JsonProperty("FILTERDIALOG")]
        [WovenProperty]
        [Preserve]
        public string FilterDialog { get; set; }

    }
}

/*
 * Realm object that groups the folder list and the analytics list read from the FOLDERS and
 * ANALYTICS JSON arrays. Both lists are get-only.
 */
using Newtonsoft.Json;
using Realms;
using System.Collections.Generic;

namespace SmartManager.Model.Analytic
{
    [Preserve(AllMembers = true)]
    public class FolderAnalytic : RealmObject
    {
        [Preserve]
        [WovenProperty]
        [JsonProperty("FOLDERS")]
        public IList<Folders> Folders { get; }

        [WovenProperty]
        [JsonProperty("ANALYTICS")]
        [Preserve]
        public IList<Analitycs> Analytics { get; }
    }
}

/*
 * Holds one analytics entry read from JSON and kept as a Realm object. Setting FolderId also
 * stores its decimal text in FolderCode, keeping both in step whenever that setter runs.
 */
using System;

namespace SmartManager.Model
{
    [Realms.Preserve(AllMembers = true)]
    public class Analytics: Realms.RealmObject
    {
        private int _id;

        [Realms.PrimaryKey]
        [Newtonsoft.Json.JsonProperty("ID")]
        public string Id { get; set; }
        [Newtonsoft.Json.JsonProperty("NAME")]
        public string Name { get; set; }
        [Newtonsoft.Json.JsonProperty("FILTERDIALOG")]
        public string FilterDialog { get; set; }
        /// <summary>
        /// ID каталога
        /// </summary>
        public string FolderCode { get; set; }
        [Newtonsoft.Json.JsonProperty("FOLDERID")]
        public int FolderId
        {
            get => _id;
            set
            {
                // For example, assigning 42 stores 42 in _id and "42" in FolderCode. Setting
                // FolderCode directly leaves FolderId unchanged.
                _id = value;
                FolderCode = value.ToString();
            }
        }
        public DateTimeOffset DateFrom { get; set; }
        public DateTimeOffset DateTo { get; set; }
    }
}

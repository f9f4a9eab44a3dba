/*
 * Describes a file attachment read from JSON and kept as a Realm object, together with the
 * business object key and definition code it carries. Setting DateAdd also fills DateAddOffset, so
 * the raw date and its local-time form are written together.
 */
using System;

namespace SmartManager.Model
{
    [Realms.Preserve(AllMembers = true)]
    public class Attachment: Realms.RealmObject
    {
        private DateTime _dateAdd;

        [Newtonsoft.Json.JsonProperty("ID")]
        public long Id { get; set; }
        [Newtonsoft.Json.JsonProperty("NDOR")]
        public int Ndor { get; set; }
        [Newtonsoft.Json.JsonProperty("FILENAME")]
        public string FileName { get; set; }
        [Newtonsoft.Json.JsonProperty("TEMPNAME")]
        public string TempName { get; set; }
        [Newtonsoft.Json.JsonProperty("USER")]
        public string User { get; set; }
        [Newtonsoft.Json.JsonProperty("DATE")]
        public DateTime DateAdd
        {
            get => _dateAdd;
            set
            {
                _dateAdd = value;
                // MinValue is checked first because building an offset from it in a zone ahead of
                // UTC would fall below the earliest representable instant and throw, so it maps to
                // DateTimeOffset.MinValue instead. Otherwise the offset follows value.Kind: Utc
                // gets offset zero, Local or Unspecified gets the local offset, and ToLocalTime
                // then shifts the result to local time. For example, a Utc 12:00 in a UTC+3 zone
                // becomes 15:00 +03:00.
                DateAddOffset = value == DateTime.MinValue ? DateTimeOffset.MinValue : new DateTimeOffset(value).ToLocalTime();
            }
        }

        public DateTimeOffset DateAddOffset { get; set; }
        [Newtonsoft.Json.JsonProperty("ISMY")]
        public bool IsMy { get; set; }
        [Newtonsoft.Json.JsonProperty("FILEEXT")]
        public string FileExt { get; set; }
        [Newtonsoft.Json.JsonProperty("FILESIZE")]
        public int FileSize { get; set; }
        [Newtonsoft.Json.JsonProperty("COMM")]
        public string Comm { get; set; }
        /// <summary>
        /// флаг "Подписан"
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ISSIGN")]
        public bool IsSign { get; set; }
        public bool IsRelated { get; set; }
        [Newtonsoft.Json.JsonProperty("BUSINESSOBJECTKEY")]
        public int BusinessObjectKey { get; set; }
        [Newtonsoft.Json.JsonProperty("BUSINESSOBJECTDEFINITIONCODE")]
        public string BusinessObjectDefinitionCode { get; set; }
        [Newtonsoft.Json.JsonProperty("BUSINESSOBJECTKEYTYPE")]
        public int BusinessObjectKeyType { get; set; }
        [Newtonsoft.Json.JsonProperty("TYPE")]
        public string Type { get; set; }
    }
}

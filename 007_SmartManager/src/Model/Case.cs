/*
 * Holds a case list row kept in Realm and filled from the server's JSON. Dates arrive as DateTime
 * but are stored in DateTimeOffset companions, so each date property converts through RealmDate on
 * get and set. FolderId is likewise kept as the string FolderCode, so only the stored companions
 * hold data.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    /// <summary>
    /// A case list row (SM.GETCASES).
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Case : RealmObject
    {
        /// <summary>
        /// Primary key, so Id must be unique among stored cases.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("ID")]
        public int Id { get; set; }

        [JsonProperty("NAME")]
        public string Name { get; set; }

        [JsonProperty("PURPOSE")]
        public string Purpose { get; set; }

        [JsonProperty("DATEFROM")]
        public DateTime DateFrom
        {
            get => RealmDate.ToDate(DateFromOffset);
            set => DateFromOffset = RealmDate.ToOffset(value);
        }

        /// <summary>
        /// Stored value behind DateFrom; MinValue here stands for no date and reads back as
        /// DateTime.MinValue.
        /// </summary>
        public DateTimeOffset DateFromOffset { get; set; }

        [JsonProperty("DATETO")]
        public DateTime DateTo
        {
            get => RealmDate.ToDate(DateToOffset);
            set => DateToOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DateToOffset { get; set; }

        /// <summary>
        /// Empty in work, "+" done.
        /// </summary>
        [JsonProperty("STATUS")]
        public string Status { get; set; }

        [JsonProperty("COMM")]
        public string Comm { get; set; }

        [JsonProperty("USERIDADD")]
        public string UserIdAdd { get; set; }

        [JsonProperty("FIOADD")]
        public string FioAdd { get; set; }

        [JsonProperty("DATEADD")]
        public DateTime DateAdd
        {
            get => RealmDate.ToDate(DateAddOffset);
            set => DateAddOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DateAddOffset { get; set; }

        [JsonProperty("HASORIG")]
        public int HasOrig { get; set; }

        [JsonProperty("HASCOMM")]
        public int HasComm { get; set; }

        /// <summary>
        /// The case folder's code, FOLDERID as text.
        /// </summary>
        public string FolderCode { get; set; }

        [JsonProperty("FOLDERID")]
        public int FolderId
        {
            // A missing or non-numeric FolderCode reads as 0; "42" gives 42.
            get => int.TryParse(FolderCode, out var id) ? id : 0;
            set => FolderCode = value.ToString();
        }
    }
}

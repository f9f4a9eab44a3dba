/*
 * Holds the full content of an opened case in Realm: the list row's fields plus the folder name
 * and child lists of originals, comments, participants and tasks. Dates and the folder id use the
 * same pattern as Case, where Realm stores DateTimeOffset or string values and the JSON-facing
 * wrappers convert them. The child lists are getter-only and owned by Realm, so deserialisation
 * adds to them rather than replacing them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    /// <summary>
    /// An opened case (SM.CASE.GETINFO); the client sets Id before storing it.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CaseDetails : RealmObject
    {
        /// <summary>
        /// Left unset, Id stays 0, so every such object would share that primary key.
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

        public DateTimeOffset DateFromOffset { get; set; }

        [JsonProperty("DATETO")]
        public DateTime DateTo
        {
            get => RealmDate.ToDate(DateToOffset);
            set => DateToOffset = RealmDate.ToOffset(value);
        }

        public DateTimeOffset DateToOffset { get; set; }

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

        /// <summary>
        /// Backing text for FolderId; a missing or non-numeric value reads back as 0.
        /// </summary>
        public string FolderCode { get; set; }

        [JsonProperty("FOLDERID")]
        public int FolderId
        {
            get => int.TryParse(FolderCode, out var id) ? id : 0;
            set => FolderCode = value.ToString();
        }

        [JsonProperty("FOLDERNAME")]
        public string FolderName { get; set; }

        /// <summary>
        /// JSON field ORIGINALS fills Attachments.
        /// </summary>
        [JsonProperty("ORIGINALS")]
        public IList<Attachment> Attachments { get; }

        [JsonProperty("COMMENTS")]
        public IList<Comment> Comments { get; }

        [JsonProperty("PARTICIPANTS")]
        public IList<SimpleParticipant> Participants { get; }

        /// <summary>
        /// Rows may carry only NAME, DESCRIPT and DATEPLAN.
        /// </summary>
        [JsonProperty("TASKS")]
        public IList<TaskInfo> Tasks { get; }
    }
}

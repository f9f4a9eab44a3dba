/*
 * Realm-persisted comment read from JSON fields for author name, author id, date, text and an
 * agreement flag. Setting Date also recomputes DateOffset, the local-time offset value kept
 * alongside it.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace SmartManager.Model
{
    [Preserve(AllMembers = true)]
    public class Comment : RealmObject
    {
        [Preserve]
        public Comment() { }

        [JsonProperty("USER")]
        [Preserve]
        public string UserName { get; set; }

        [JsonProperty("USERID")]
        [Preserve]
        public string UserId { get; set; }

        private DateTime _date;
        [JsonProperty("DATE")]
        public DateTime Date 
        { 
            get { return _date; }
            set 
            {
                _date = value;
                // DateTime.MinValue is mapped straight to DateTimeOffset.MinValue, because
                // converting it to an offset and then to local time can fall outside the
                // representable range and throw.
                DateOffset = value == DateTime.MinValue ? DateTimeOffset.MinValue : new DateTimeOffset(value).ToLocalTime();
            }
        }

        [Preserve]
        public DateTimeOffset DateOffset { get; set; }

        [JsonProperty("TEXT")]
        [Preserve]
        public string Message { get; set; }

        [JsonProperty("ISAGREE")]
        [Preserve]
        public string IsAgree { get; set; }
    }
}

/*
 * Holds one history entry for Realm storage. Setting Date also fills DateOffset, so both stay in
 * step when JSON is read.
 */
using System;
using Newtonsoft.Json;
using Realms;

namespace SmartManager.Model
{
    public class HistoryItem : RealmObject
    {
        private DateTime _date;

        [JsonProperty("USERID")]
        public string UserId { get; set; }

        [JsonProperty("USER")]
        public string UserName { get; set; }

        [JsonProperty("DATE")]
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                // DateTime.MinValue maps straight to DateTimeOffset.MinValue, because converting
                // it through a local offset ahead of UTC would fall below the DateTimeOffset range
                // and throw. Otherwise a UTC value of 12:00 becomes 15:00 +03:00 on a machine in
                // UTC+3.
                DateOffset = value == DateTime.MinValue
                    ? DateTimeOffset.MinValue
                    : new DateTimeOffset(value).ToLocalTime();
            }
        }

        public DateTimeOffset DateOffset { get; set; }

        [JsonProperty("TEXT")]
        public string Text { get; set; }
    }
}

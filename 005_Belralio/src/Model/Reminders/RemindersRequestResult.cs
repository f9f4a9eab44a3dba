/*
 * Response wrapper that keeps active and disabled reminders in two separate lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model.Reminders
{
    public class RemindersRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("ACTIVEREMINDERS")]
        public List<Reminder> ActiveReminders { get; set; }

        [JsonProperty("DISABLEDREMINDERS")]
        public List<Reminder> DisabledReminders { get; set; }
    }
}

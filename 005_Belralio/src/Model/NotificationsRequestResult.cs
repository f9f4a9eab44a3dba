/*
 * Response wrapper for one page of notifications, with the NOTIFICATIONS array and the page size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Belralio.Model
{
    public class NotificationsRequestResult : Common.CoreStandard.Model.RequestResult
    {
        [JsonProperty("NOTIFICATIONS")]
        public List<Notification> Notifications { get; set; }

        [JsonProperty("PAGESIZE")]
        public int PageSize { get; set; }
    }
}

/*
 * Reminder with schedule, location and lead time. It has no JsonProperty attributes, so Json.NET
 * matches JSON keys to the property names.
 */
using System;

namespace Belralio.Model
{
    public class Reminder
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AllDay { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
        public int MethodId { get; set; }
        public int MinutesBefore { get; set; }
    }
}

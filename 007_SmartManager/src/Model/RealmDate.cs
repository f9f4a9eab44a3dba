using System;

namespace SmartManager.Model
{
    /// <summary>
    /// Realm keeps no DateTime, so server dates are stored as DateTimeOffset; MinValue (no date) maps to MinValue both ways.
    /// </summary>
    internal static class RealmDate
    {
        public static DateTimeOffset ToOffset(DateTime value) => value == DateTime.MinValue ? DateTimeOffset.MinValue : new DateTimeOffset(value).ToLocalTime();

        public static DateTime ToDate(DateTimeOffset value) => value == DateTimeOffset.MinValue ? DateTime.MinValue : value.LocalDateTime;
    }
}

/*
 * Json.NET converter for DateTime and DateTimeOffset members, nullable or not. When reading, it
 * takes a date the reader has already parsed; a string is tried first as the /Date(...)/ form,
 * then in the current culture, then in the invariant culture. When writing, it emits round-trip
 * "o" text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.CoreStandard.Converters
{
	/// <summary>
	/// Reads the server's dates: "/Date(ms[+hhmm])/", ISO 8601 and culture date strings; writes ISO 8601.
	/// </summary>
	public class JsonDateTimeConverter : DateTimeConverterBase
	{
		/// <summary>
		/// Group 1 is milliseconds since the Unix epoch. Group 2 is the optional offset, which is
		/// only tested for presence; its digits are not applied.
		/// </summary>
		static readonly Regex MicrosoftDateRegex = new Regex(@"^/Date\((-?\d+)([+-]\d{4})?\)/$");

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var nullable = Nullable.GetUnderlyingType(objectType) != null;
			var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
			DateTime? date = null;
			switch (reader.Value)
			{
				case DateTime dateTime:
					date = dateTime;
					break;
				case DateTimeOffset dateTimeOffset:
					date = dateTimeOffset.LocalDateTime;
					break;
				case string text:
					date = parse(text);
					break;
			}
			// Unparseable strings and non-date tokens give null for nullable targets and the
			// type's default value otherwise.
			if (date == null)
				return nullable ? null : type == typeof(DateTimeOffset) ? (object)default(DateTimeOffset) : default(DateTime);
			if (type != typeof(DateTimeOffset))
				return date.Value;
			// MinValue maps straight to DateTimeOffset.MinValue, because converting it with a
			// local offset east of UTC would fall below the smallest representable instant.
			return date.Value == DateTime.MinValue ? DateTimeOffset.MinValue : new DateTimeOffset(date.Value);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var text = value is DateTimeOffset dateTimeOffset ? dateTimeOffset.ToString("o", CultureInfo.InvariantCulture)
				: ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			writer.WriteValue(text);
		}

		static DateTime? parse(string text)
		{
			var match = MicrosoftDateRegex.Match(text.Trim());
			if (match.Success)
			{
				var date = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value));
				// Example: "/Date(0)/" gives 1970-01-01 00:00 as UTC, while "/Date(0+0100)/" gives
				// that same instant in the device's local time.
				return match.Groups[2].Success ? date.LocalDateTime : date.UtcDateTime;
			}
			if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out var parsed)
				|| DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsed))
				return parsed;
			return null;
		}
	}
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.CoreStandard.Converters
{
	/// <summary>
	/// Date (DateTime, DateTimeOffset or a date string) as text in the culture's short date and time; an unset date gives an empty text.
	/// </summary>
	public class DateToString : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime date;
			if (value is DateTime dateTime)
				date = dateTime;
			else if (value is DateTimeOffset dateTimeOffset)
				date = dateTimeOffset.LocalDateTime;
			else if (!(value is string text) || !DateTime.TryParse(text, culture, DateTimeStyles.None, out date))
				return string.Empty;
			return date == DateTime.MinValue ? string.Empty : Format(date, culture ?? CultureInfo.CurrentCulture);
		}

		protected virtual string Format(DateTime date, CultureInfo culture) => date.ToString("g", culture);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}

	/// <summary>
	/// Date with the month in words and the time.
	/// </summary>
	public class DateToFullString : DateToString
	{
		protected override string Format(DateTime date, CultureInfo culture) => date.ToString("f", culture);
	}

	/// <summary>
	/// Time alone for today's dates, the short date for others.
	/// </summary>
	public class DateToStringShort : DateToString
	{
		protected override string Format(DateTime date, CultureInfo culture) => date.ToString(date.Date == DateTime.Today ? "t" : "d", culture);
	}
}

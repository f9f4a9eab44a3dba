using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.CoreStandard.Converters
{
	/// <summary>
	/// One-way converter made from a function, e.g. new GenericConverter(Converter.StringNotNullOrEmpty).
	/// </summary>
	public class GenericConverter : IValueConverter
	{
		readonly Func<object, object> _convert;

		public GenericConverter(Func<object, object> convert)
		{
			_convert = convert;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _convert(value);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}

	/// <summary>
	/// Conversion functions for GenericConverter.
	/// </summary>
	public static class Converter
	{
		public static object StringNotNullOrEmpty(object value) => !string.IsNullOrEmpty(value?.ToString());
	}
}

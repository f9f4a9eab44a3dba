using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Common.CoreStandard.Converters
{
	/// <summary>
	/// Turns the value into a bool by a test.
	/// </summary>
	public abstract class BoolConverterBase : IValueConverter
	{
		protected abstract bool Test(object value);

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Test(value);

		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}

	public class InverseBoolConverter : BoolConverterBase
	{
		protected override bool Test(object value) => !(value is bool flag && flag);

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Test(value);
	}

	/// <summary>
	/// The same as InverseBoolConverter, under the name some pages use.
	/// </summary>
	public class ReversedBoolConverter : InverseBoolConverter
	{
	}

	public class IsAboveZeroConverter : BoolConverterBase
	{
		protected override bool Test(object value) =>
			value is IConvertible && double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out var number) && number > 0;
	}

	/// <summary>
	/// True for a collection or text with at least one element.
	/// </summary>
	public class IsNotEmptyConverter : BoolConverterBase
	{
		protected override bool Test(object value) => value is IEnumerable items && items.GetEnumerator().MoveNext();
	}

	public class IsNullConverter : BoolConverterBase
	{
		protected override bool Test(object value) => value == null;
	}

	public class IsNotNullConverter : BoolConverterBase
	{
		protected override bool Test(object value) => value != null;
	}

	/// <summary>
	/// True when the value is set and its text is not empty.
	/// </summary>
	public class StringNotNullOrEmptyToBoolConverter : BoolConverterBase
	{
		protected override bool Test(object value) => Converter.StringNotNullOrEmpty(value) is true;
	}

	/// <summary>
	/// The same as StringNotNullOrEmptyToBoolConverter, under the name some pages use.
	/// </summary>
	public class IsNotNullOrEmptyToBoolConverter : StringNotNullOrEmptyToBoolConverter
	{
	}
}

/*
 * Lets a date picker show no date: while NullableDate is null, the Format is saved and replaced
 * with a single space, and the saved format comes back once a date is set. NullableDate is
 * two-way: setting it pushes the date into Date, and a Date the user picks is copied back.
 */
using System;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Date picker that may hold no date (shown empty); NullableDate follows the picked date.
	/// </summary>
	public class NullableDatePicker : DatePicker
	{
		public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).update());

		/// <summary>
		/// Holds the real format only while the picker is blank; null means the format is in use.
		/// </summary>
		string _format;

		public NullableDatePicker()
		{
			update();
		}

		public DateTime? NullableDate
		{
			get => (DateTime?)GetValue(NullableDateProperty);
			set => SetValue(NullableDateProperty, value);
		}

		void update()
		{
			if (NullableDate.HasValue)
			{
				if (_format != null)
				{
					Format = _format;
					_format = null;
				}
				Date = NullableDate.Value.Date;
			}
			else if (_format == null)
			{
				_format = Format;
				Format = " ";
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// Comparing only the date part stops update and this copy-back from setting each other
			// in a loop.
			if (propertyName == DateProperty.PropertyName && NullableDate?.Date != Date)
				NullableDate = Date;
		}
	}
}

/*
 * Works like the nullable date picker, but for times. While NullableTime is null, the Format is
 * saved and swapped for a single space. A set value restores the format and moves into Time, and a
 * time the user picks is copied back through the two-way property.
 */
using System;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Time picker that may hold no time (shown empty); NullableTime follows the picked time.
	/// </summary>
	public class NullableTimePicker : TimePicker
	{
		public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(NullableTimePicker), null, BindingMode.TwoWay,
			propertyChanged: (bindable, oldValue, newValue) => ((NullableTimePicker)bindable).update());

		string _format;

		public NullableTimePicker()
		{
			update();
		}

		public TimeSpan? NullableTime
		{
			get => (TimeSpan?)GetValue(NullableTimeProperty);
			set => SetValue(NullableTimeProperty, value);
		}

		void update()
		{
			if (NullableTime.HasValue)
			{
				if (_format != null)
				{
					Format = _format;
					_format = null;
				}
				// The whole TimeSpan is copied, so the comparison in OnPropertyChanged matches
				// exactly and the copy-back stops.
				Time = NullableTime.Value;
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
			if (propertyName == TimeProperty.PropertyName && NullableTime != Time)
				NullableTime = Time;
		}
	}
}

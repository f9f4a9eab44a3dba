/*
 * Builds its own content: a header, a date picker, a time picker and Cancel/OK buttons, all hidden
 * until IsOpen turns true. OnPropertyChanged mirrors IsOpen into the content's visibility and
 * HeaderText into the header label. Date joins both pickers while the time picker is shown.
 */
using System;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Date and time picker that opens with IsOpen; OK closes it and raises DateSelected.
	/// </summary>
	public class DateTimePickerView : SfPicker
	{
		readonly Label _header = new Label { FontAttributes = FontAttributes.Bold };
		readonly DatePicker _datePicker = new DatePicker();
		readonly TimePicker _timePicker = new TimePicker();

		public event EventHandler<DateSelectedEventArgs> DateSelected;

		public DateTimePickerView() : this(true)
		{
		}

		protected DateTimePickerView(bool withTime)
		{
			_timePicker.IsVisible = withTime;
			var okButton = new Button { Text = Properties.Resources.Ok };
			okButton.Clicked += (sender, args) =>
			{
				// Closed before DateSelected is raised, so handlers see the picker already closed.
				IsOpen = false;
				DateSelected?.Invoke(this, new DateSelectedEventArgs(Date));
			};
			var cancelButton = new Button { Text = Properties.Resources.Cancel };
			cancelButton.Clicked += (sender, args) => IsOpen = false;
			Content = new StackLayout
			{
				IsVisible = false,
				Children = { _header, _datePicker, _timePicker, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancelButton, okButton } } }
			};
		}

		public DateTime Date
		{
			// Example: a date at midnight plus 14:30 gives that day at 14:30. In date-only mode
			// the time is left out even though the setter stored it.
			get => _timePicker.IsVisible ? _datePicker.Date + _timePicker.Time : _datePicker.Date;
			set
			{
				_datePicker.Date = value.Date;
				_timePicker.Time = value.TimeOfDay;
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == IsOpenProperty.PropertyName)
				Content.IsVisible = IsOpen;
			else if (propertyName == HeaderTextProperty.PropertyName)
				_header.Text = HeaderText;
		}
	}
}

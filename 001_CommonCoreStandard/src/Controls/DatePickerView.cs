namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Picker of a date alone.
	/// </summary>
	public class DatePickerView : DateTimePickerView
	{
		public DatePickerView() : base(false)
		{
		}
	}
}

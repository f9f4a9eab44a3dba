// Stand-in for Syncfusion SfPicker (Syncfusion.Core.XForms): keeps its dialog settings and whether the dialog is open.
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
	public enum PickerMode { Default, Dialog }

	public class SfPicker : ContentView
	{
		public static readonly BindableProperty ColumnHeaderHeightProperty = Bindable.Create<SfPicker, double>(nameof(ColumnHeaderHeight));
		public static readonly BindableProperty PickerHeightProperty = Bindable.Create<SfPicker, double>(nameof(PickerHeight));
		public static readonly BindableProperty PickerWidthProperty = Bindable.Create<SfPicker, double>(nameof(PickerWidth));
		public static readonly BindableProperty PickerModeProperty = Bindable.Create<SfPicker, PickerMode>(nameof(PickerMode));
		public static readonly BindableProperty HeaderTextProperty = Bindable.Create<SfPicker, string>(nameof(HeaderText));
		/// <summary>
		/// IsOpen and the other settings are only stored and no picker or dialog is drawn, whereas
		/// Syncfusion opens its dialog when IsOpen turns true in Dialog mode.
		/// </summary>
		public static readonly BindableProperty IsOpenProperty = Bindable.Create<SfPicker, bool>(nameof(IsOpen));

		public double ColumnHeaderHeight { get => (double)GetValue(ColumnHeaderHeightProperty); set => SetValue(ColumnHeaderHeightProperty, value); }
		public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }
		public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }
		public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
		public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
		public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
	}
}

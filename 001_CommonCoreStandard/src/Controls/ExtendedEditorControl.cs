/*
 * Maps IsExpandable to AutoSize: TextChanges when true, Disabled when false. The default false
 * runs no callback, so AutoSize keeps the Editor's own setting until the property is set.
 */
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Editor whose height follows its text while IsExpandable is set.
	/// </summary>
	public class ExtendedEditorControl : Editor
	{
		public static readonly BindableProperty IsExpandableProperty = BindableProperty.Create(nameof(IsExpandable), typeof(bool), typeof(ExtendedEditorControl), false,
			propertyChanged: (bindable, oldValue, newValue) =>
				((Editor)bindable).AutoSize = (bool)newValue ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled);

		public bool IsExpandable
		{
			get => (bool)GetValue(IsExpandableProperty);
			set => SetValue(IsExpandableProperty, value);
		}
	}
}

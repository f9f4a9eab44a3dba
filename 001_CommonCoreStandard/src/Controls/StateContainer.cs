/*
 * Chooses which of several views to show from a State value. Whenever State changes, or the
 * Conditions list gains or loses entries, the first condition whose State has the same text as the
 * current State becomes the content. When none match, the content becomes null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Shows the content of the condition whose State matches the current State.
	/// </summary>
	[ContentProperty(nameof(Conditions))]
	public class StateContainer : ContentView
	{
		public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(object), typeof(StateContainer), null,
			propertyChanged: (bindable, oldValue, newValue) => ((StateContainer)bindable).choose());

		public StateContainer()
		{
			Conditions.CollectionChanged += (sender, args) => choose();
		}

		public object State
		{
			get => GetValue(StateProperty);
			set => SetValue(StateProperty, value);
		}

		public ObservableCollection<StateCondition> Conditions { get; } = new ObservableCollection<StateCondition>();

		void choose()
		{
			// Matching is done by ToString text, so a string in XAML matches an enum or number
			// State; for example, "Busy" matches an enum value Busy. Two null States also match.
			Content = Conditions.FirstOrDefault(condition => Equals(condition.State?.ToString(), State?.ToString()))?.Content;
		}
	}

	[ContentProperty(nameof(Content))]
	public class StateCondition
	{
		public object State { get; set; }

		public Xamarin.Forms.View Content { get; set; }
	}
}

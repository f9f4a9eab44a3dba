/*
 * Wraps an Entry and a hidden suggestion ListView in a vertical stack, in an order chosen by the
 * constructor flag. Text changes go to TextChanged first and are then copied into
 * ViewModel.SearchString. While ContextHelpEnabled is set, they are also passed to
 * ViewModel.ReReadSuggestions. The list's source and visibility are read again from the ViewModel
 * on each of its PropertyChanged events. Completing the entry or calling Search runs
 * ViewModel.SearchCommand, and picking a suggestion raises SuggestionSelected with the item.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Entry with a list of suggestions from its ViewModel below it; choosing one raises SuggestionSelected.
	/// </summary>
	public class ContextHelpSearchbar : ContentView
	{
		public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ContextHelpSearchbar), null,
			propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpSearchbar)bindable).TextEntry.Placeholder = (string)newValue);

		public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(ContextHelpSearchbar), Keyboard.Default,
			propertyChanged: (bindable, oldValue, newValue) => ((ContextHelpSearchbar)bindable).TextEntry.Keyboard = (Keyboard)newValue);

		readonly ListView _suggestionList = new ListView { IsVisible = false, HasUnevenRows = true };
		ContextHelpViewModelBase _viewModel;

		public event EventHandler<object> SuggestionSelected;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		/// <summary>
		/// Hides VisualElement.Focused and is raised when the inner entry gets focus; handlers
		/// attached through a base-type reference get the base event instead.
		/// </summary>
		public new event EventHandler<FocusEventArgs> Focused;

		public ContextHelpSearchbar() : this(false)
		{
		}

		protected ContextHelpSearchbar(bool suggestionsAbove)
		{
			TextEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, Text = string.Empty };
			TextEntry.TextChanged += onTextChanged;
			// Does nothing when there is no ViewModel or no SearchCommand.
			TextEntry.Completed += (sender, args) => ViewModel?.SearchCommand?.Execute(null);
			TextEntry.Focused += (sender, args) =>
			{
				ContextHelpEnabled = true;
				Focused?.Invoke(this, args);
			};
			_suggestionList.ItemSelected += (sender, args) =>
			{
				// Resetting SelectedItem to null fires this handler again; the check ends that
				// second call. The reset also lets the same item be picked twice in a row.
				if (args.SelectedItem == null)
					return;
				_suggestionList.SelectedItem = null;
				SuggestionSelected?.Invoke(this, args.SelectedItem);
			};
			var layout = new StackLayout { Spacing = 0 };
			// The casts give both branches of ?: the common type View; the flag only swaps which
			// child comes first.
			layout.Children.Add(suggestionsAbove ? (Xamarin.Forms.View)_suggestionList : TextEntry);
			layout.Children.Add(suggestionsAbove ? (Xamarin.Forms.View)TextEntry : _suggestionList);
			Content = layout;
		}

		public Entry TextEntry { get; }

		public Entry Editor => TextEntry;

		/// <summary>
		/// Whether typing asks the ViewModel for suggestions; focusing the entry turns it back on.
		/// </summary>
		public bool ContextHelpEnabled { get; set; } = true;

		public string Placeholder
		{
			get => (string)GetValue(PlaceholderProperty);
			set => SetValue(PlaceholderProperty, value);
		}

		public Keyboard Keyboard
		{
			get => (Keyboard)GetValue(KeyboardProperty);
			set => SetValue(KeyboardProperty, value);
		}

		public DataTemplate SuggestionItemDataTemplate
		{
			get => _suggestionList.ItemTemplate;
			set => _suggestionList.ItemTemplate = value;
		}

		public ContextHelpViewModelBase ViewModel
		{
			get => _viewModel;
			// Unsubscribes from the old ViewModel before subscribing to the new one, so a replaced
			// ViewModel no longer drives this list.
			set
			{
				if (_viewModel != null)
					_viewModel.PropertyChanged -= onViewModelPropertyChanged;
				_viewModel = value;
				if (_viewModel != null)
					_viewModel.PropertyChanged += onViewModelPropertyChanged;
				// Refreshes at once, so a null ViewModel clears and hides the list.
				showSuggestions();
			}
		}

		/// <summary>
		/// Puts the text into the entry and runs the ViewModel's search for it.
		/// </summary>
		public void Search(string text)
		{
			// Setting Text fires onTextChanged, which starts ReReadSuggestions. ClearContext then
			// nulls the request, so a result still pending is dropped and the list stays cleared.
			TextEntry.Text = text;
			if (ViewModel == null)
				return;
			ViewModel.SearchString = text;
			ViewModel.ClearContext();
			ViewModel.SearchCommand?.Execute(null);
		}

		async void onTextChanged(object sender, TextChangedEventArgs e)
		{
			TextChanged?.Invoke(this, e);
			if (ViewModel == null)
				return;
			// SearchString is updated even when context help is off; only the suggestion lookup is
			// skipped.
			ViewModel.SearchString = e.NewTextValue;
			if (ContextHelpEnabled)
				await ViewModel.ReReadSuggestions(e.NewTextValue);
		}

		void onViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) => showSuggestions();

		void showSuggestions()
		{
			_suggestionList.ItemsSource = _viewModel?.Suggestions;
			// Comparing with true turns a null ViewModel into hidden.
			_suggestionList.IsVisible = _viewModel?.IsSuggestionsVisible == true;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.CoreStandard.ViewModel;

namespace Common.CoreStandard.Controls
{
	/// <summary>
	/// Suggestions for the text typed into a ContextHelpSearchbar.
	/// </summary>
	public abstract class ContextHelpViewModelBase : BaseViewModel
	{
		string _searchString;
		string _request;
		bool _isSuggestionsVisible;
		List<object> _suggestions = new List<object>();

		public event EventHandler SuggestionsVisibleChanged;

		/// <summary>
		/// Runs the search for SearchString (the entry's Completed, ContextHelpSearchbar.Search).
		/// </summary>
		public ICommand SearchCommand { get; set; }

		public string SearchString
		{
			get => _searchString;
			set => SetPropertyChanged(ref _searchString, value);
		}

		public bool IsSuggestionsAlwaysVisible { get; set; }

		public bool IsSuggestionsVisible
		{
			get => _isSuggestionsVisible;
			set
			{
				if (SetPropertyChanged(ref _isSuggestionsVisible, value))
					SuggestionsVisibleChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public List<object> Suggestions
		{
			get => _suggestions;
			private set => SetPropertyChanged(ref _suggestions, value);
		}

		/// <summary>
		/// Text that choosing the item puts into the entry.
		/// </summary>
		public abstract string GetValue(object item);

		/// <summary>
		/// Suggestions for the text, or null when there are none.
		/// </summary>
		public abstract Task<List<object>> GetSuggestionsInner(string messageText);

		public virtual bool SearchCondition(string messageText) => true;

		/// <summary>
		/// Loads the suggestions for the text; a result that arrives after a newer request or ClearContext is dropped.
		/// </summary>
		public async Task ReReadSuggestions(string messageText)
		{
			messageText = messageText ?? string.Empty;
			_request = messageText;
			var suggestions = SearchCondition(messageText) ? await GetSuggestionsInner(messageText) : null;
			if (_request != messageText)
				return;
			Suggestions = suggestions ?? new List<object>();
			IsSuggestionsVisible = IsSuggestionsAlwaysVisible || Suggestions.Count > 0;
		}

		public void ClearContext()
		{
			_request = null;
			Suggestions = new List<object>();
			IsSuggestionsVisible = IsSuggestionsAlwaysVisible;
		}
	}
}

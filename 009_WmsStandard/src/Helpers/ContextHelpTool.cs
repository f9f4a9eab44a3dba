/*
 * Fills a context-help entry from a process view model's field value. When autocomplete data
 * exists, the text is set on the entry at once. Otherwise the plain value is queued in a list the
 * caller owns, to be applied later.
 */
using Belralio.Model;
using System;
using System.Collections.Generic;
using WmsStandard.Controls;
using WmsStandard.Model;
using WmsStandard.ViewModel;
using Xamarin.Forms;

namespace WmsStandard.Helpers
{
    public static class ContextHelpTool
    {
        public static void InitializeSearchBarValue(ContextHelpEntry searchbar, string fieldName, IProcess viewModel, List<(ContextHelpEntry Entry, string TextValue)> entriesToInitialize)
        {
            if (viewModel.AutoCompleteContent != null
                && viewModel.AutoCompleteContent.TryGetValue(fieldName, out object autoCompleteValue)
                && autoCompleteValue != null)
            {
                // The raw content value becomes the selected item's Code, and the autocomplete
                // value becomes the shown text; a null content value leaves SelectedItem
                // untouched.
                viewModel.Content.TryGetValue(fieldName, out object value);
                if (value != null)
                    searchbar.SelectedItem = new AutoCompleteValue { Code = Convert.ToString(value) };
                searchbar.SetTextWithoutSuggestions(Convert.ToString(autoCompleteValue));
                return;
            }

            // no autocomplete data available, so try here with string conversion:
            if (viewModel.Content.TryGetValue(fieldName, out object val) && val != null)
            {
                // the entry's default value takes precedence
                var defValue = Convert.ToString(searchbar.DefaultValue);
                // A default is only used when the field already has a non-null value, and a
                // default that is blank or whitespace is ignored.
                if (!string.IsNullOrWhiteSpace(defValue))
                    val = defValue;
                entriesToInitialize.Add((searchbar, Convert.ToString(val)));
            }
        }
    }
}

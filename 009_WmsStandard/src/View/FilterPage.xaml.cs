/*
 * Builds a filter form at run time from the view model's FilterFields and writes the entered
 * values back into AdditionalFilter when the user taps Apply. setFields adds each field's controls
 * to ItemsGrid in a fixed order: an optional header label, a comparison Picker, then the value
 * controls for the field's type. The picker handler, the clear buttons and actualizeFilters all
 * find related controls by their position in ItemsGrid.Children, so that order must not change.
 * actualizeFilters walks the children in the same order: the first value control it meets for a
 * field fills FirstValue and the second fills SecondValue. The page sets the Android keyboard mode
 * to Resize while shown and back to Pan when it is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Controls.Bindings;
using Common.CoreStandard.Converters.MultiValue;
using Common.CoreStandard.ViewModel;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using WmsStandard.Controls;
using WmsStandard.Resources;
using WmsStandard.Model;
using WmsStandard.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using MultiBinding = Common.CoreStandard.Controls.Bindings.MultiBinding;


namespace WmsStandard.View
{
	public partial class FilterPage
	{
		/// <summary>
		/// Localized display names for every comparison. Each picker lists a filtered copy of
		/// these, and actualizeFilters maps the selected text back to the enum by searching this
		/// full table. Two identical display names would therefore resolve to whichever entry comes
		/// first.
		/// </summary>
		private static readonly Dictionary<ComparisonType, string> _comparisonDisplayName = new Dictionary<ComparisonType, string>
		{
			{ComparisonType.NoComparison, WmsResources.NoComparison},
			{ComparisonType.More, WmsResources.More},
			{ComparisonType.Less, WmsResources.Less},
			{ComparisonType.Equally, WmsResources.Equally},
			{ComparisonType.NotEqual, WmsResources.NotEqual},
			{ComparisonType.Between, WmsResources.Between},
			{ComparisonType.Contains, WmsResources.Contains}
		};

		/// <summary>
		/// InitializeComponent must run before setFields, because setFields fills ItemsGrid and
		/// binds LoadingIndicator, which come from the XAML.
		/// </summary>
		public FilterPage(FilterViewModel filterViewModel, Action afterApplyFilter, ProcessPositionsTypeViewModel processPositionsTypeViewModel = null, ProcessesViewModel processesViewModel = null) : base(filterViewModel)
		{
			InitializeComponent();

			setFields(filterViewModel);

			var buttonApply = new ToolbarItem
			{
				Text = WmsResources.Apply,
				IconImageSource = "accept_white.png"
			};

			// Apply rebuilds ViewModel.AdditionalFilter from the grid, hands the result to the
			// calling screen's view model, runs the callback, and then closes the page.
			buttonApply.Clicked += (sender, args) =>
			{
				actualizeFilters(ItemsGrid, true);
				// Only one target receives the filter. processPositionsTypeViewModel takes
				// precedence when both are given.
				if (processPositionsTypeViewModel != null)
				{
					processPositionsTypeViewModel.AdditionalFilter = ViewModel.AdditionalFilter;
				}
				else if (processesViewModel != null)
				{
					processesViewModel.AdditionalFilter = ViewModel.AdditionalFilter;
				}

				afterApplyFilter?.Invoke();
				Navigation.SmartPop(true);
			};

			ToolbarItems.Add(buttonApply);
		}

		protected override void OnAppearing()
		{
			// Resize shrinks the window when the keyboard opens, so entries low in the grid can
			// still be scrolled into view. OnDisappearing switches the mode back to Pan.
			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
			base.OnAppearing();  
		}

		/// <summary>
		/// Row accounting: j is the first grid row of the current field's block. A normal block
		/// uses 3 rows (header, picker, values). A date block uses 4 rows, and a switch block
		/// advances j by 2. For example, a numeric field with a header followed by a date field:
		/// the label goes on row 0, the picker on 1 and the entries on 2, so j becomes 3; the date
		/// field then uses rows 3 to 6, so j becomes 7.
		/// </summary>
		private void setFields(FilterViewModel filterViewModel)
		{
			// With no fields, the method returns before the loading-indicator binding at the end
			// is set.
			if (!filterViewModel.FilterFields.Any())
			{
				return;
			}

			var isBusyBinding = new MultiBinding { Converter = new MultiBoolOrConverter() };
			var rowCount = 0;
			var j = 0;

			foreach (var filterField in filterViewModel.FilterFields.Values)
			{
				var fieldName = !string.IsNullOrEmpty(filterField.FieldAlias) ? filterField.FieldAlias : filterField.FieldCode;
				DataType tempType;
				// The one-letter type code selects the set of controls. Any unrecognised code
				// falls to Default, which gets the same entry controls as a text field.
				switch (filterField.Type)
				{
					case "N":
						tempType = DataType.NumericEntry;
						break;
					case "S":
						tempType = DataType.TextEntry;
						break;
					case "D":
						tempType = DataType.DatePicker;
						break;
					case "C":
						tempType = DataType.Switch;
						break;
					case "A":
						tempType = DataType.AutoComplete;
						break;
					case "E":
						tempType = DataType.Expression;
						break;
					default:
						tempType = DataType.Default;
						break;
				}
				// The lookup returns the stored entry, or creates a NoComparison entry with an
				// empty value. It gives null only when the dictionary already holds null for this
				// name, and such a field gets no controls.
				var additionalFilterValue = getAdditionFilterValue(filterViewModel, fieldName, tempType);
				if (additionalFilterValue == null)
				{
					continue;
				}
				
				rowCount = j;
				// temp keeps the block's first row, because rowCount moves on. The switch check
				// box is placed on this row.
				var temp = j;
				if (!string.IsNullOrEmpty(filterField.DisplayName) && tempType != DataType.Switch)
				{
					var fieldDisplayNameLabel = new Label
					{
						Text = filterField.DisplayName,
						VerticalOptions = LayoutOptions.StartAndExpand,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						FontAttributes = FontAttributes.Bold,
						TextColor = Color.Black,
						HorizontalTextAlignment = TextAlignment.Start,
						VerticalTextAlignment = TextAlignment.Start
					};
					ItemsGrid.Children.Add(fieldDisplayNameLabel, 0, temp);
					Grid.SetColumnSpan(fieldDisplayNameLabel, 4);

					// With a header, rowCount moves to the row below it. Without a header, the
					// picker goes on row j.
					rowCount = j + 1;
				}

				// Copying the table keeps removals away from the shared static dictionary. Numeric
				// and date fields lose Contains, text fields lose Between, and auto-complete
				// fields keep only NoComparison, Equally and NotEqual.
				var compTypeDisplayName = new Dictionary<ComparisonType, string>(_comparisonDisplayName);
				if (tempType == DataType.NumericEntry || tempType == DataType.DatePicker)
				{
					compTypeDisplayName.Remove(ComparisonType.Contains);
				}
				else if(tempType == DataType.TextEntry)
				{
					compTypeDisplayName.Remove(ComparisonType.Between);
				}
				else if (tempType == DataType.AutoComplete)
				{
					compTypeDisplayName.Remove(ComparisonType.More);
					compTypeDisplayName.Remove(ComparisonType.Less);
					compTypeDisplayName.Remove(ComparisonType.Between);
					compTypeDisplayName.Remove(ComparisonType.Contains);
				}
				
				// If the stored comparison is one this field's list no longer contains, compType
				// stays null and the picker starts with nothing selected.
				compTypeDisplayName.TryGetValue((ComparisonType) additionalFilterValue.ComparisonType, out var compType);
				
				var comparisonLabel = new Picker
				{
					Title = WmsResources.TypeOfComparison,
					ClassId = fieldName,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					ItemsSource = compTypeDisplayName.Values.ToList(),
					SelectedItem = compType,
					IsVisible = tempType != DataType.Switch
				};
				// dataType is copied into a local so the handler below keeps this field's type.
				var dataType = tempType;
				// The handler shows or hides the controls placed right after this picker. Offsets
				// for entry fields: +1 first entry, +2 dash, +3 second entry, +4 clear button
				// (numeric only). Date-only fields: +1 date, +2 clear, +3 second date, +4 clear.
				// Date-and-time fields: +1 date, +2 time, +3 clear, +4 date, +5 time, +6 clear.
				// Auto-complete fields: +1 button, +2 clear. Switch fields never reach this
				// handler, because their picker is hidden.
				comparisonLabel.SelectedIndexChanged += (sender, arguments) =>
				{
					// ReSharper disable once PossibleNullReferenceException
					var selectedValue = comparisonLabel.SelectedItem.ToString();
					var comparisonType = compTypeDisplayName.FirstOrDefault(val => val.Value.CompareEx(selectedValue)).Key;
					var itemsGrid = sender as Picker;
					// The picker's own position in ItemsGrid.Children is the base for all the
					// offsets below.
					var index = ItemsGrid.Children.IndexOf(itemsGrid);
					switch (comparisonType)
					{
						// NoComparison hides every value control of the field.
						case ComparisonType.NoComparison:
							if (dataType == DataType.DatePicker)
							{
								ItemsGrid.Children[index + 1].IsVisible = false;
								ItemsGrid.Children[index + 2].IsVisible = false;
								ItemsGrid.Children[index + 3].IsVisible = false;
								ItemsGrid.Children[index + 4].IsVisible = false;

								if (filterField.DateTimeFormat == FieldDateFormat.DateTime)
								{
									ItemsGrid.Children[index + 5].IsVisible = false;
									ItemsGrid.Children[index + 6].IsVisible = false;
								}
							}
							else if(dataType == DataType.AutoComplete)
							{
								ItemsGrid.Children[index + 1].IsVisible = false;
								ItemsGrid.Children[index + 2].IsVisible = false;
							}
							else
							{
								ItemsGrid.Children[index + 1].IsVisible = false;
								ItemsGrid.Children[index + 2].IsVisible = false;
								ItemsGrid.Children[index + 3].IsVisible = false;
								if (dataType == DataType.NumericEntry)
									ItemsGrid.Children[index + 4].IsVisible = false;
							}

							break;
						// Between shows both value rows. It is absent from the text and
						// auto-complete lists, so here the else branch runs only for numeric,
						// expression and default fields.
						case ComparisonType.Between:
							if (dataType == DataType.DatePicker)
							{
								ItemsGrid.Children[index + 1].IsVisible = true;
								ItemsGrid.Children[index + 2].IsVisible = true;
								ItemsGrid.Children[index + 3].IsVisible = true;
								ItemsGrid.Children[index + 4].IsVisible = true;

								if (filterField.DateTimeFormat == FieldDateFormat.DateTime)
								{
									ItemsGrid.Children[index + 5].IsVisible = true;
									ItemsGrid.Children[index + 6].IsVisible = true;
								}
							}
							else
							{
								ItemsGrid.Children[index + 1].IsVisible = true;
								ItemsGrid.Children[index + 2].IsVisible = true;
								ItemsGrid.Children[index + 3].IsVisible = true;
								// Only a numeric field has a clear button at index+4; other fields
								// have only three controls after the picker.
								if (dataType == DataType.NumericEntry)
									ItemsGrid.Children[index + 4].IsVisible = true;
								// Narrowing the first entry to one column frees columns 1 and 2
								// for the dash and the second entry.
								var firstFilter = ItemsGrid.Children[index + 1];
								Grid.SetColumnSpan(firstFilter, 1);
							}

							break;
						default:
							if (dataType == DataType.AutoComplete)
							{
								ItemsGrid.Children[index + 1].IsVisible = true;
								ItemsGrid.Children[index + 2].IsVisible = true;
							}
							else if (dataType == DataType.DatePicker)
							{
								// Single-value date comparisons show only the first date row. For
								// a date-and-time field, +3 is that row's clear button, so it is
								// turned back on, and the whole second row (+4 to +6) is hidden.
								ItemsGrid.Children[index + 1].IsVisible = true;
								ItemsGrid.Children[index + 2].IsVisible = true;
								ItemsGrid.Children[index + 3].IsVisible = false;
								ItemsGrid.Children[index + 4].IsVisible = false;

								if (filterField.DateTimeFormat == FieldDateFormat.DateTime)
								{
									ItemsGrid.Children[index + 3].IsVisible = true;
									ItemsGrid.Children[index + 4].IsVisible = false;
									ItemsGrid.Children[index + 5].IsVisible = false;
									ItemsGrid.Children[index + 6].IsVisible = false;
								}
							}
							else
							{
								// Single-value entry comparisons show only the first entry,
								// widened to all four columns. The dash, the second entry and a
								// numeric field's clear button are hidden.
								var firstFilter = ItemsGrid.Children[index + 1];
								ItemsGrid.Children[index + 1].IsVisible = true;
								ItemsGrid.Children[index + 2].IsVisible = false;
								ItemsGrid.Children[index + 3].IsVisible = false;
								if (dataType == DataType.NumericEntry)
									ItemsGrid.Children[index + 4].IsVisible = false;
								Grid.SetColumnSpan(firstFilter, 4);
							}

							break;
					}
					ViewModel.IsRefreshing = true;
				};

				ItemsGrid.Children.Add(comparisonLabel, 0, rowCount);
				Grid.SetColumnSpan(comparisonLabel, 4);

				rowCount++;

				// These flags set the initial visibility. The first value and its clear button
				// show unless NoComparison is selected; the dash and the second value show only
				// for Between.
				var noComparison = additionalFilterValue.ComparisonType == (int) ComparisonType.NoComparison;
				var between = additionalFilterValue.ComparisonType == (int) ComparisonType.Between;

				if (tempType == DataType.NumericEntry || tempType == DataType.TextEntry || tempType == DataType.Expression || tempType == DataType.Default)
				{
					var fieldValueEntry = getCustomContentField(fieldName,
						additionalFilterValue.FirstValue, tempType, filterField, !noComparison);
					
					var fieldValueEntry2 = getCustomContentField(fieldName,
						additionalFilterValue.SecondValue, tempType, filterField, between);

					ItemsGrid.Children.Add(fieldValueEntry, 0, rowCount);
					if (!between)
					{
						// When not in Between mode, a text entry spans all four columns. A numeric
						// entry spans three, leaving column 3 for its clear button.
						Grid.SetColumnSpan(fieldValueEntry, tempType == DataType.TextEntry ? 4 : 3);
					}
					ItemsGrid.Children.Add(getDashLabel(between), 1, rowCount);
					ItemsGrid.Children.Add(fieldValueEntry2, 2, rowCount);
					if (tempType == DataType.NumericEntry)
					{
						var clearButton = createClearButton(filterField, tempType, !noComparison);
						ItemsGrid.Children.Add(clearButton, 3, rowCount);
					}
				}
				else if (tempType == DataType.DatePicker)
				{
					// Each date row holds a date picker in column 0. A date-and-time field adds a
					// time picker in columns 1 and 2. A clear button sits in column 3.
					var dateOneValue = getCustomDatePicker(fieldName,
						additionalFilterValue.FirstValue,
						filterField, tempType, !noComparison);
					ItemsGrid.Children.Add(dateOneValue, 0, rowCount);
					if (filterField.DateTimeFormat == FieldDateFormat.Date)
					{
						var firstClearButton = createClearButton(filterField, tempType, !noComparison);
						ItemsGrid.Children.Add(firstClearButton, 3, rowCount);
					}
					else
					{
						var timeOneValue = getCustomTimePicker(fieldName,
							additionalFilterValue.FirstValue,
							filterField, tempType, !noComparison);
						ItemsGrid.Children.Add(timeOneValue, 1, rowCount);
						Grid.SetColumnSpan(timeOneValue, 2);
						var firstClearButton = createClearButton(filterField, tempType, !noComparison);
						ItemsGrid.Children.Add(firstClearButton, 3, rowCount);
					}

					rowCount++;

					// The second row is visible only for Between. It takes the extra grid row that
					// the j++ below accounts for.
					var dateTwoValue = getCustomDatePicker(fieldName,
						additionalFilterValue.SecondValue,
						filterField, tempType, between);
					ItemsGrid.Children.Add(dateTwoValue, 0, rowCount);

					if (filterField.DateTimeFormat == FieldDateFormat.Date)
					{
						var secondClearButton = createClearButton(filterField, tempType, between);
						ItemsGrid.Children.Add(secondClearButton, 3, rowCount);
					}
					else
					{
						var timeTwoValue = getCustomTimePicker(fieldName,
							additionalFilterValue.SecondValue,
							filterField, tempType, between);
						ItemsGrid.Children.Add(timeTwoValue, 1, rowCount);
						Grid.SetColumnSpan(timeTwoValue, 2);
						var secondClearButton = createClearButton(filterField, tempType, between);
						ItemsGrid.Children.Add(secondClearButton, 3, rowCount);
					}
					j++;
				}
				else if (tempType == DataType.AutoComplete)
				{
					var autoCompleteButton = getAutoCompleteButton(fieldName,
						filterField, !noComparison, additionalFilterValue);

					ItemsGrid.Children.Add(autoCompleteButton, 0, rowCount);
					Grid.SetColumnSpan(autoCompleteButton, 3);

					var clearButton = createClearButton(filterField, tempType, !noComparison);
					ItemsGrid.Children.Add(clearButton, 3, rowCount);
				}
				else if (tempType == DataType.Switch)
				{
					// The stored value is read as a number and as a bool. For example, 1 gives 1 >
					// 0, so the box is checked; "True" parses as a bool, so it is checked; false
					// fails the number parse and parses as bool false, so it is unchecked.
					var value = default(double);
					var boolValue = false;

					if (additionalFilterValue.FirstValue != null)
					{
						double.TryParse(additionalFilterValue.FirstValue.ToString(), out value);
						bool.TryParse(additionalFilterValue.FirstValue.ToString(), out boolValue);
					}
					
					var firstValueFilter = new CustomSfCheckBox
					{
						Name = fieldName,
						IsChecked = ((value > 0) | boolValue),
						IsVisible = true,
						IsEnabled = true,
						DefaultValue = filterField.DefaultValue,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Margin = new Thickness(0, 10, 10, 5),
						Text = filterField.DisplayName
					};
					ItemsGrid.Children.Add(firstValueFilter, 0, temp);
					// The switch uses only rows temp and temp+1 (its picker and check box share
					// row temp), so j advances by 2 instead of 3.
					j--;
				}

				j += 3;
			}

			// One Auto-height row is added per counted row. Unused rows in a block have no
			// children and take no space.
			for (var i = 0; i < j; i++)
			{
				ItemsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
			}
			// The loading indicator runs while ViewModel.IsBusy is true. The clear buttons set
			// IsBusy through their Busy scope.
			isBusyBinding.Bindings.Add(new Binding(nameof(ViewModel.IsBusy), BindingMode.OneWay, source: ViewModel));
			LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty, isBusyBinding.ProvideValue(LoadingIndicator));
		}

		/// <summary>
		/// Shows the stored display name (SecondValue) when there is one, and otherwise the field
		/// caption. Tapping the button opens a picker page for the field.
		/// </summary>
		private AutoCompleteButton getAutoCompleteButton(string fieldName, FilterField filterField,
			bool isVisible, FilterParams filterValue)
		{
			var autoCompleteButton = new AutoCompleteButton
			{
				FieldName = fieldName,
				FieldCaption = filterField.DisplayName,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				BackgroundColor = Color.White,
				HeightRequest = 50,
				ShowIcon = true,
				CornerRadius = 5,
				FontSize = 16,
				TextColor = Color.FromHex("#820A47"),
				BorderColor = Color.FromHex("#820A47"),
				BorderWidth = 1,
				ImageAlignment = Alignment.End,
				IsEnabled = true,
				IsRequired = true,
				IsVisible = isVisible,
				Text = ViewModel.AdditionalFilter.ContainsKey(fieldName) && !string.IsNullOrEmpty((string) ViewModel.AdditionalFilter[fieldName].SecondValue) ?
					(string) ViewModel.AdditionalFilter[fieldName].SecondValue : filterField.DisplayName
			};
			// The Refreshing scope is held only while the page is pushed, not while the user makes
			// a choice there.
			autoCompleteButton.Clicked += (sender, e) =>
			{
				using (new Refreshing(ViewModel))
				{
					Navigation.SmartPush(new NewAutoCompletePage(new Wms.ViewModel.NewAutoCompleteViewModel
					{
						Process = ViewModel.Process,
						Item = ViewModel.Item,
						FieldName = fieldName,
						FieldValue = Convert.ToString(filterValue),
						PageTitle = filterField.DisplayName,
						AfterTapped = autoCompleteObject =>
						{
							// The chosen entry's Code goes to FirstValue and its Name to
							// SecondValue. actualizeFilters later reads FirstValue back, and the
							// button's text comes from SecondValue when the page is rebuilt.
							var autoComplete = autoCompleteObject as AutoCompleteValue;
							if (autoComplete == null)
							{
								return null;
							}
							autoCompleteButton.Text = autoComplete.Name;
							ViewModel.AdditionalFilter[fieldName].FirstValue = autoComplete.Code;
							ViewModel.AdditionalFilter[fieldName].SecondValue = autoComplete.Name;
							return null;
						}
					}), true);
				}
			};
			return autoCompleteButton;
		}

		/// <summary>
		/// The entry is wrapped in an SfTextInputLayout, and the layout is what goes into the grid.
		/// Visibility is therefore set on the layout, and actualizeFilters and the clear button
		/// reach the entry through InputView.
		/// </summary>
		private Xamarin.Forms.View getCustomContentField(string fieldName,
			object fieldValue, DataType type, FilterField filterField, bool isVisible)
		{
			var customEntry = new CustomEntry
			{
				Name = fieldName,
				Text = Convert.ToString(fieldValue),
				Keyboard = type == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text,
				IsRequired = false,
				Placeholder = filterField.DisplayName,
				VerticalOptions = LayoutOptions.StartAndExpand,
				DefaultValue = filterField.DefaultValue,
				IsVisible = true,
				IsEnabled = true,
				Type = type
			};
			
			if (type == DataType.NumericEntry)
			{
				// Only numeric entries validate their text as it is typed.
				customEntry.TextChanged += customContentFieldTextChanged;
			}

			var textInputLayout = new SfTextInputLayout
			{
				ReserveSpaceForAssistiveLabels = false,
				Hint = filterField.DisplayName,
				VerticalOptions = LayoutOptions.End,
				IsEnabled = true,
				InputView = customEntry,
				ContainerType = Syncfusion.XForms.TextInputLayout.ContainerType.Filled,
				UnfocusedColor = Color.Black,
				Padding = new Thickness(0, 0, 0, 20),
				IsVisible = isVisible
			};

			textInputLayout.BackgroundColor = Color.Transparent;
			textInputLayout.ContainerBackgroundColor = Color.Transparent;

			textInputLayout.FocusedStrokeWidth = 1;
			textInputLayout.UnfocusedStrokeWidth = 1;
			textInputLayout.UnfocusedColor = Color.FromHex("#820A47");
			textInputLayout.FocusedColor = Color.FromHex("#820A47");

			// This last assignment wins, so assistive-label space ends up reserved despite the
			// false set in the initializer.
			textInputLayout.ReserveSpaceForAssistiveLabels = true;

			return textInputLayout;
		}

		/// <summary>
		/// Keeps a numeric entry to at most 12 integer digits plus an optional dot and up to 5
		/// decimals. For example, "12.34" typed on to "12.345678" is reset to "12.34", and "-5" is
		/// reset to the previous text.
		/// </summary>
		private static void customContentFieldTextChanged(object sender, TextChangedEventArgs e)
		{
			var entry = (sender as CustomEntry);
			if (entry == null)
			{
				return;
			}

			var oldText = e.OldTextValue;
			var newText = e.NewTextValue;
			
			var regexp = "^[0-9]{0,12}([.][0-9]{0,5})?$";
			// If the old text was itself invalid, the change is accepted. This also ends the
			// second event raised by the revert below, because that event's old text is the
			// rejected value.
			var isValid = Regex.IsMatch(oldText, regexp, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
			if (!isValid)
			{
				return;
			}

			isValid = Regex.IsMatch(newText, regexp, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
			// When the new text is valid, the assignment sets the same text again and raises no
			// further change.
			entry.Text = isValid ? newText : oldText;
		}

		private Label getDashLabel(bool isVisible)
		{
			var fieldValueLabel = new Label
			{
				Text = "-",
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				IsVisible = isVisible
			};
			return fieldValueLabel;
		}

		private CustomDatePicker getCustomDatePicker(string fieldName, object fieldValue,
			FilterField filterField, DataType type, bool isVisible)
		{
			// The picker widths are fractions of the main page width, less fixed margins. For
			// example, a width of 400 gives 400 - 48 - 30 = 322, so the date picker requests 193.2
			// and the time picker 96.6.
			var parentWidth = Application.Current.MainPage.Width;
			var indent = 48;
			var padding = 15;
			var width = parentWidth - indent - padding * 2;
			// DateTime.MinValue is the placeholder that getAdditionFilterValue stores for new date
			// filters. It is replaced with the current moment so the picker does not open at year
			// 1.
			if (fieldValue is DateTime minDate && minDate == DateTime.MinValue)
			{
				fieldValue = DateTime.Now;
			}

			var picker = new CustomDatePicker
			{
				Name = fieldName,
				NullableDate = DateTime.TryParse(fieldValue?.ToString(), out var dateTime) ? dateTime : (DateTime?) null,
				IsRequired = false,
				DefaultValue = filterField.DefaultValue,
				Type = type,
				IsVisible = isVisible,
				IsEnabled = true,
				WidthRequest = width * 0.6
			};

			return picker;
		}

		private CustomTimePicker getCustomTimePicker(string fieldName, object fieldValue,
			FilterField filterField, DataType type, bool isVisible)
		{
			var parentWidth = Application.Current.MainPage.Width;
			var indent = 48;
			var padding = 15;
			var width = parentWidth - indent - padding * 2;

			// The "Time_" prefix keeps this name apart from the date picker's. actualizeFilters
			// finds a time picker by its position right after the date picker, not by name.
			var timePicker = new CustomTimePicker
			{
				Name = $"Time_{fieldName}",
				NullableTime = DateTime.TryParse(fieldValue?.ToString(), out var dateTime) ? dateTime.TimeOfDay : (TimeSpan?) null,
				IsRequired = false,
				DefaultValue = filterField.DefaultValue,
				Type = type,
				IsVisible = isVisible,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				IsEnabled = true,
				WidthRequest = width * 0.3
			};

			return timePicker;
		}

		/// <summary>
		/// Clears the value controls to the button's left, found by the button's own index in the
		/// grid. Taps are ignored while the view model is busy.
		/// </summary>
		private ExtendedButton createClearButton(FilterField filterField, DataType type, bool isVisible)
		{
			var clearButton = new ExtendedButton
			{
				ImageSource = "ic_action_discard.png",
				BackgroundColor = Color.Transparent,
				HeightRequest = 48,
				WidthRequest = 48,
				IsVisible = isVisible,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			clearButton.Clicked += (sender, args) =>
			{
				var button = sender as ExtendedButton;
				if (button == null)
				{
					return;
				}

				var index = ItemsGrid.Children.IndexOf(button);
				if (ViewModel.IsBusy)
				{
					return;
				}
				using (new Busy(ViewModel))
				{
					if (type == DataType.DatePicker)
					{
						// For a date-and-time field, the time picker is at index-1 and the date
						// picker at index-2. For a date-only field, the date picker is at index-1.
						// Cleared pickers get a null nullable value and show today or midnight.
						var i = index - 1;
						if (filterField.DateTimeFormat != FieldDateFormat.Date)
						{
							var timeValue = (CustomTimePicker) ItemsGrid.Children[i];
							if (timeValue != null)
							{
								timeValue.NullableTime = null;
								timeValue.Time = TimeSpan.Zero;
							}

							var dateValue = ItemsGrid.Children[i - 1] as CustomDatePicker;
							if (dateValue != null)
							{
								dateValue.NullableDate = null;
								dateValue.Date = DateTime.Today;
							}
						}
						else
						{
							var value = ItemsGrid.Children[i] as CustomDatePicker;
							if (value != null)
							{
								value.NullableDate = null;
								value.Date = DateTime.Today;
							}
						}
					}
					else if (type == DataType.NumericEntry)
					{
						// A numeric field's children run first entry, dash, second entry, clear.
						// So index-1 is the second entry's layout and index-3 (i - 2) the first's;
						// both are emptied.
						var i = index - 1;
						
						var containerValue = ItemsGrid.Children[i] as SfTextInputLayout;
						if(containerValue != null)
						{
							var textValue = containerValue.InputView as CustomEntry;
							if (textValue != null)
							{
								textValue.Text = string.Empty;
							}
						}
						
						var target = ItemsGrid.Children[i - 2] as SfTextInputLayout;
						if (target == null)
						{
							return;
						}
						
						var value = target.InputView as CustomEntry;
						if (value != null)
						{
							value.Text = string.Empty;
						}
					}
					else if (type == DataType.AutoComplete)
					{
						// Resets the button caption and empties the stored code and name, so Apply
						// sends no auto-complete value.
						var fieldValueButton = ItemsGrid.Children[index - 1] as AutoCompleteButton;
						if (fieldValueButton == null)
						{
							return;
						}
						fieldValueButton.Text = fieldValueButton.FieldCaption;
						if (ViewModel.AdditionalFilter.ContainsKey(fieldValueButton.FieldName))
						{
							ViewModel.AdditionalFilter[fieldValueButton.FieldName].FirstValue = string.Empty;
							ViewModel.AdditionalFilter[fieldValueButton.FieldName].SecondValue = string.Empty;
						}
					}
				}
			};
			return clearButton;
		}

		/// <summary>
		/// Returns the stored filter for the field, or creates a NoComparison filter whose two
		/// values hold a type-specific empty value (0, empty string, DateTime.MinValue or false).
		/// </summary>
		private FilterParams getAdditionFilterValue(FilterViewModel filterViewModel, string fieldName, DataType type)
		{
			// The new entry persists only when the view model already has an AdditionalFilter
			// dictionary. actualizeFilters looks every field up by name in that dictionary.
			var addFilter = filterViewModel.AdditionalFilter ?? new Dictionary<string, FilterParams>();
			if (addFilter.TryGetValue(fieldName, out var filter))
			{
				return filter;
			}
			object zero;
			switch (type)
			{
				case DataType.NumericEntry:
					zero = 0;
					break;
				case DataType.TextEntry:
					zero = string.Empty;
					break;
				case DataType.DatePicker:
					zero = DateTime.MinValue;
					break;
				case DataType.Switch:
					zero = false;
					break;
				case DataType.Default:
					zero = string.Empty;
					break;
				case DataType.AutoComplete:
					zero = string.Empty;
					break;
				default:
					zero = string.Empty;
					break;
			}

			filter = new FilterParams
			{
				ComparisonType = (int) ComparisonType.NoComparison,
				FirstValue = zero,
				SecondValue = zero
			};
			addFilter.Add(fieldName, filter);
			return filter;
		}

		/// <summary>
		/// Reads every control back into a copy of AdditionalFilter. The copy replaces the view
		/// model's dictionary only when applyFilter is true.
		/// </summary>
		private void actualizeFilters(Grid grid, bool applyFilter)
		{
			// Filling a separate dictionary keeps the loop from changing the view model's
			// dictionary while its entries are reassigned.
			var tempFilters = new Dictionary<string, FilterParams>();

			foreach (var additional in ViewModel.AdditionalFilter)
			{
				tempFilters[additional.Key] = additional.Value;
			}
			
			var editedFields = new List<string>();
			foreach (var view in grid.Children)
			{
				var itemTypePicker = view as Picker;
				if (itemTypePicker != null)
				{
					var fieldName = itemTypePicker.ClassId;
					// Each picker comes before its value controls in the children, so the
					// comparison type is already updated when the Between check for the second
					// date runs.
					var comparisonType = _comparisonDisplayName.FirstOrDefault(comparison => comparison.Value.CompareEx(Convert.ToString(itemTypePicker.SelectedItem))).Key;
					if (!tempFilters.ContainsKey(fieldName))
					{
						continue;
					}

					var temp = tempFilters[fieldName];
					temp.ComparisonType = (int) comparisonType;
					tempFilters[fieldName] = temp;
				}
				
				var dateValue = view as CustomDatePicker;
				if (dateValue != null)
				{
					var fieldName = string.IsNullOrWhiteSpace(dateValue.Name) ? string.Empty : dateValue.Name;
					var date = dateValue.NullableDate;
					if (date != null)
					{
						var index = grid.Children.IndexOf(dateValue);
						// The time comes from the CustomTimePicker directly after the date picker,
						// if there is one, and is added to the date. For example, 5 March plus
						// 14:30 gives 5 March 14:30.
						var temp = index + 1 < grid.Children.Count ? grid.Children[index + 1] as CustomTimePicker : null;
						var time = temp?.NullableTime;
						if (time != null)
						{
							date = date.Value.Add(time.Value);
						}
					}

					if (string.IsNullOrWhiteSpace(fieldName))
					{
						continue;
					}
					
					var temporary = tempFilters[fieldName];
					// The field's first date picker always sets FirstValue, even to null. The
					// second one sets SecondValue only when the comparison is Between.
					if (!editedFields.Contains(fieldName))
					{
						temporary.FirstValue = date;
						editedFields.Add(fieldName);
					}
					else if (temporary.ComparisonType == (int) ComparisonType.Between)
					{
						temporary.SecondValue = date;
					}

					tempFilters[fieldName] = temporary;
				}
				
				var textInputLayout = view as SfTextInputLayout;
				if (textInputLayout != null)
				{
					var customEntry = textInputLayout.InputView as CustomEntry;
					if(customEntry == null)
					{
						continue;
					}
					
					var fieldValue = customEntry.Text;
					var fieldName = customEntry.Name;
					if (string.IsNullOrWhiteSpace(fieldName))
					{
						continue;
					}
					var temporary = tempFilters[fieldName];
					// Hidden controls are read too. For entry fields the second entry always
					// writes SecondValue, whatever the comparison.
					if (!editedFields.Contains(fieldName))
					{
						temporary.FirstValue = fieldValue;
						editedFields.Add(fieldName);
					}
					else
					{
						temporary.SecondValue = fieldValue;
					}

					tempFilters[fieldName] = temporary;
				}

				var checkBox = view as CustomSfCheckBox;
				if (checkBox != null)
				{
					var boolValue = checkBox.IsChecked;
					var fieldName = checkBox.Name;
					if (string.IsNullOrWhiteSpace(fieldName))
					{
						continue;
					}
					var temporary = tempFilters[fieldName];
					// Check boxes set only FirstValue, as a bool.
					if (!editedFields.Contains(fieldName))
					{
						temporary.FirstValue = boolValue;
						editedFields.Add(fieldName);
					}

					tempFilters[fieldName] = temporary;
				}
				
				var autoCompleteButton = view as AutoCompleteButton;
				if (autoCompleteButton != null)
				{
					var fieldName = autoCompleteButton.FieldName;
					var temporary = tempFilters[fieldName];
					if (!editedFields.Contains(fieldName))
					{
						// The code stored by the selection callback is copied into FirstValue.
						// Without a stored entry the value becomes empty and the field is not
						// marked as edited.
						if (ViewModel.AdditionalFilter.ContainsKey(fieldName))
						{
							temporary.FirstValue = (string) ViewModel.AdditionalFilter[fieldName].FirstValue;
							editedFields.Add(fieldName);
						}
						else
						{
							temporary.FirstValue = string.Empty;
						}
					}

					tempFilters[fieldName] = temporary;
				}
			}

			if (applyFilter)
			{
				ViewModel.AdditionalFilter = tempFilters;
			}
		}
		
		/// <summary>
		/// Restores Pan, because the keyboard mode is an application-wide setting and would
		/// otherwise stay on Resize for later pages.
		/// </summary>
		protected override void OnDisappearing()
		{
			Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
			base.OnDisappearing();
		}
	}
}

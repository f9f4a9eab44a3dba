/*
 * Builds an editable form for one item from its content field definitions and turns the user's
 * entries back into an item that is saved to the server or stored offline. The constructor calls
 * setFields, which adds controls to ItemsGrid in label and data row pairs. It records each
 * control's child index in _fieldCodeIndexPairs and puts scannable fields into per-prefix queues
 * in _queuesByPrefixes. The barcode message handler and the focus handlers use those queues and
 * indexes to choose which control receives a scanned code. CheckFieldValid and the toolbar save
 * both call actualizeFields, which copies the view model's dictionaries and overlays control
 * values. _fieldCode lets only one server field check run at a time and blocks saving while a
 * check has failed, and _connectionStatus, set on each save, decides whether required-field rules
 * apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Controls.Bindings;
using Common.CoreStandard.Converters.MultiValue;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Wms.ViewModel;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using WmsStandard.Controls;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using WmsStandard.ViewModel;

using Text = Common.CoreStandard.Tools.Text;
using MultiBinding = Common.CoreStandard.Controls.Bindings.MultiBinding;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace WmsStandard.View
{
	public partial class ItemEditPage : ItemEditPageXaml
	{
		/// <summary>
		/// Each pair's string is assigned to its entry's Text in OnLoaded, after which the list is
		/// replaced by an empty one.
		/// </summary>
		private List<(ContextHelpEntry, string)> _contextHelpEntriesToInitialize = new List<(ContextHelpEntry, string)>();
		/// <summary>
		/// Upper-cased alias, or code when there is no alias, mapped to the index in
		/// ItemsGrid.Children of the control that setFields added for it. Add throws if two visible
		/// fields resolve to the same name.
		/// </summary>
		private readonly Dictionary<string, int> _fieldCodeIndexPairs = new Dictionary<string, int>();
		/// <summary>
		/// Enabled, scannable text and autocomplete fields, queued in setFields order under their
		/// barcode prefix. The scan handler fills the field at the head and moves it to the tail,
		/// so repeated scans with one prefix cycle through its fields.
		/// </summary>
		private readonly Dictionary<string, Queue<ContentField>> _queuesByPrefixes = new Dictionary<string, Queue<ContentField>>();
		/// <summary>
		/// Queue key for fields that have no barcode prefix, and for scanned codes that match none
		/// of the configured prefixes.
		/// </summary>
		private readonly string _emptyPrefix = "Empty";
		/// <summary>
		/// Set by each save click before actualizeFields runs. Required-field rules in
		/// actualizeFields apply only while it is true, and it stays false until the first save, so
		/// checks made before then ignore required fields.
		/// </summary>
		private bool _connectionStatus;
		/// <summary>
		/// Name of the field whose server check is running or last failed; null when none.
		/// CheckFieldValid claims and releases it, and the save click stops while it is set.
		/// </summary>
		private string _fieldCode;
		/// <summary>
		/// Kept so OnAppearing can subscribe the same delegate again after OnDisappearing removed
		/// it.
		/// </summary>
		private Action<string> _scannedCodeHandler;
		/// <summary>
		/// Offline saves write the gathered item through this repository.
		/// </summary>
		private readonly ItemRealmRepository _itemRealmRepository = ItemRealmRepository.Instance;

		/// <summary>
		/// items and methodCode are used only by the save button, for the multi-edit save and the
		/// save-confirmation request. setFields is async void, so it may still be awaiting server
		/// calls after the constructor returns.
		/// </summary>
		public ItemEditPage(ItemViewModel itemViewModel, Action afterSave, List<Item> items = null, string methodCode = "")
			: base(itemViewModel)
		{
			InitializeComponent();

			setFields(itemViewModel);

			// A read-only page gets neither the save toolbar item nor the barcode subscription.
			if (itemViewModel.EditMode == Settings.EditMode.View)
				return;

			var editCode = new ToolbarItem
			{
				Text = ViewModel.EditButtonText,
				Icon = (FileImageSource) ViewModel.EditIconName
			};

			// Runs in this order: check the focused field, stop if a check is pending or failed,
			// decide online or offline, guard against re-entry, gather values, optionally confirm,
			// then save.
			editCode.Clicked += async (sender, args) =>
			{
				// A failed check leaves _fieldCode set, so the return below keeps the save from
				// going ahead with a value the server rejected.
				await checkFocusedField(itemViewModel);
				if (!string.IsNullOrEmpty(_fieldCode))
					return;
				// Online when the constrained network is reachable or automatic offline mode is
				// off. With offline mode off, the online route is taken even without a network.
				_connectionStatus = ApplicationBase.IsConstrainedNetworkReachable || !Settings.AutomaticallyOfflineMode;
				if (ViewModel.IsBusy)
					return;
				using (new Busy(ViewModel))
				{
					// With saveContent true the gathered values are also written back into the
					// view model. A null result means a required-field alert has already been
					// shown.
					var item = actualizeFields(ItemsGrid, true);
					// The confirmation dialog appears only when the server check succeeds. Its
					// text is the server's success message or the default question, and answering
					// No cancels the save. A failed check saves without asking.
					if (itemViewModel.NeedSaveConfirmation)
					{
						var checkResult = await WebRequestsService.CheckItemSaveConfirmation(item, methodCode);
						if (checkResult.Success)
						{
							var successMessage = checkResult.SuccessMessage;
							string saveMessage = string.IsNullOrEmpty(successMessage) ? WmsResources.SaveQuestion : successMessage;
							if (!await UserDialogs.Instance.ConfirmAsync(saveMessage,
								 null, WmsResources.Yes, WmsResources.No))
								return;
						}
					}

					if (item == null)
						return;

					item.AdditionalKeys = ViewModel.AdditionalKeys;
					if (_connectionStatus)
					{
						SaveRequestResult result = new SaveRequestResult();
						// Multi-edit copies every key of the edited content, not only changed
						// ones, into each selected item, then sends them all in one request. With
						// an empty list in multi-edit mode nothing is sent and result stays a new
						// SaveRequestResult.
						if (items != null && items.Count > 0 && itemViewModel.EditMode == Settings.EditMode.MultiEdit)
						{
							foreach (var editableItem in items)
							{
								foreach (KeyValuePair<string, object> keyValuePair in item.Content)
									editableItem.Content[keyValuePair.Key] = keyValuePair.Value;
							}
							result = await WebRequestsService.MultiSaveProcessPositions(items, methodCode);
						}
						else if (itemViewModel.EditMode != Settings.EditMode.MultiEdit)
						{
							result = await WebRequestsService.SaveDocumentPosition(item);
						}

						// On an error the handler returns here, so afterSave is not called and the
						// page stays open for correction.
						var resultHandleResult = RequestHandler.HandleRequestResult(
							new RequestHandlingParameters
							{
								RequestResult = result,
								IsAwaitingClosureOnErrorMessage = true
							});

						if (resultHandleResult.HasError)
							return;

						afterSave?.Invoke();

						var labels = result.PrintLabels;
						// On UWP with print type "LP" and labels returned, the labels are sent to
						// a receiver keyed by the item type, and the page does not pop itself.
						if (Device.RuntimePlatform == "UWP" && Text.CompareEx(Settings.PrintType, "LP") && labels != null && labels.Count > 0)
						{
							MessagingCenter.Send(labels, Tools.Messages.ItemPreviousPage + ViewModel.Type);
						}
						else
						{
							Navigation.SmartPop(true);
						}
					}
					else if (Settings.AutomaticallyOfflineMode)
					{
						// Offline items get a description built as lines of bold caption and value
						// separated by <br>. It starts with the timestamp, then the QR code when
						// scanning is on, then each field marked for the description.
						var nt = new System.Text.StringBuilder();
						nt.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.DateOfAddition, item.TimeStamp);
						if (ViewModel.CanScanQr)
						{
							nt.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.QrCode, ViewModel.QrCode);
						}
						foreach (var field in ViewModel.ContentFields.Values)
						{
							if (!field.VisibleInDescription)
								continue;
							var fieldName = !string.IsNullOrEmpty(field.FieldsAlias) ? field.FieldsAlias.ToUpper() : field.Code.ToUpper();
							// Content is keyed by the upper-cased alias or code. A missing key
							// prints an empty value, because TryGetValue leaves itemContent null.
							item.Content.TryGetValue(fieldName, out var itemContent);
							nt.AppendFormat("<b>{0}</b> {1}<br>", field.DisplayName, itemContent);
						}

						var description = nt.ToString();
						// Removes the trailing "<br>" (4 characters): "<b>A</b> 1<br>" becomes
						// "<b>A</b> 1". The timestamp line is always appended, so the string is
						// never shorter than 4.
						var str = description.Substring(0, description.Length - 4);
						item.Description = str;
						_itemRealmRepository.UpdateItem(item);
						afterSave?.Invoke();
						Navigation.SmartPop(true);
					}
					else
					{
						UserDialogs.Instance.Toast(WmsResources.NeedConnection);
					}
				}
			};
			ToolbarItems.Add(editCode);

			// Unsubscribing first keeps one handler per page id if the constructor's subscription
			// runs again. The handler is dropped while the page is hidden and added again as it
			// appears, so a closed page is not kept by the application.
			MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);
			MessagingCenter.Subscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id,
				_scannedCodeHandler = scannedCode =>
				{
					// The first prefix in settings order that the code starts with wins. With
					// prefixes "0" and "01" in that order, "0123" matches "0".
					var prefixes = Settings.BarcodePrefixes;
					BarcodePrefix matchingPrefix = null;
					ContentField fieldToScan = null;
					foreach (BarcodePrefix barcodePrefix in prefixes)
						if (scannedCode.StartsWith(barcodePrefix.Prefix))
						{
							matchingPrefix = barcodePrefix;
							break;
						}

					var prefix = matchingPrefix == null ? _emptyPrefix : matchingPrefix.Prefix;
					// Dequeues the head field for this prefix. Without a queue for the prefix,
					// fieldToScan stays null and the code is ignored.
					if (_queuesByPrefixes.TryGetValue(prefix, out var queue))
						fieldToScan = queue.Dequeue();

					if (fieldToScan == null)
						return;

					var fieldName = !string.IsNullOrEmpty(fieldToScan.FieldsAlias) ? fieldToScan.FieldsAlias.ToUpper() : fieldToScan.Code.ToUpper();
					if (!_fieldCodeIndexPairs.TryGetValue(fieldName, out var fieldIndex))
						return;

					// The prefix is cut off unless the setting says the content keeps it. Prefix
					// "AB" and code "AB123" give "123".
					if (matchingPrefix != null && !matchingPrefix.ContentIncludesPrefix)
						scannedCode = scannedCode.Substring(matchingPrefix.Prefix.Length);

					// "A" fields were built as a wrapper grid whose first child is the
					// AutoCompleteButton, and that grid sits at the recorded index.
					if (fieldToScan.Type == "A")
					{
						var dtg = ItemsGrid.Children[fieldIndex] as Grid;
						var grid = dtg?.Children[0];
						if (grid is AutoCompleteButton autoComplete)
						{
							// Looks up the code on the server on the main thread. With no match it
							// shows a toast and clears the button and both content dictionaries.
							// Otherwise it stores code and name and applies any dependent values
							// the server returned.
							Device.BeginInvokeOnMainThread(async () =>
							{
								var requestResult = await checkBarcodeValue(fieldName, scannedCode);
								var mostSuitableValue = requestResult?.MostSuitableValue;
								if (mostSuitableValue == null)
								{
									UserDialogs.Instance.Toast(String.Format(WmsResources.ThereIsNoValueByTheCode, scannedCode));
									autoComplete.Text = string.Empty;
									ViewModel.Content[fieldName] = string.Empty;
									ViewModel.AutoCompleteContent[fieldName] = string.Empty;
								}
								else
								{
									autoComplete.Text = mostSuitableValue.Name;
									ViewModel.Content[fieldName] = mostSuitableValue.Code;
									ViewModel.AutoCompleteContent[fieldName] = mostSuitableValue.Name;

									var contentToChange = requestResult.ContentToChange;
									var autoCompleteContentToChange = requestResult.AutoCompleteContentToChange;
									if (contentToChange != null && contentToChange.Any() ||
										autoCompleteContentToChange != null && autoCompleteContentToChange.Any())
									actualizeContent(contentToChange, autoCompleteContentToChange);
								}
							});
						}
					}
					else if (fieldToScan.Type == "S")
					{
						// "S" fields were built as an SfTextInputLayout holding a CustomEditor.
						// The scanned text goes into both the editor and the content, then the
						// server check runs if the field needs it.
						var itemGrid = ItemsGrid.Children[fieldIndex] as SfTextInputLayout;
						var editor = itemGrid?.InputView as CustomEditor;
						if (editor != null)
						{
							editor.Text = scannedCode;
							ViewModel.Content[fieldName] = scannedCode;
							if (fieldToScan.NeedCheckValue)
								CheckFieldValid(editor);
						}
					}

					// Putting the field back at the tail makes the rotation work. With fields X
					// and Y under one prefix, scans fill X, Y, then X again.
					queue.Enqueue(fieldToScan);
				});
		}

		protected override void OnAppearing()
		{
			// Resize mode is set here and switched back to pan in OnDisappearing.
			ApplicationBase.Current.On<Android>().UseWindowSoftInputModeAdjust(
				WindowSoftInputModeAdjust.Resize);
			base.OnAppearing();

			// Unsubscribing before subscribing leaves exactly one subscription for this page id,
			// however often the page appears.
			MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);
			if (_scannedCodeHandler != null)
				MessagingCenter.Subscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id, _scannedCodeHandler);

			if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
			{
				var wiredScannerProvider = DependencyService.Get<IWiredScannerProvider>();
				// Gets the provider up to four times in a row, without waiting in between, and
				// uses the first non-null result.
				if (wiredScannerProvider == null)
					for (var i = 0; i < 3; i++)
					{
						wiredScannerProvider = DependencyService.Get<IWiredScannerProvider>();
						if (wiredScannerProvider != null)
							break;
					}

				// Registers this page with the scanner provider under this page's id.
				wiredScannerProvider?.SetPageId(Id);
			}

			// Bluetooth scanners and ProviderToScanningPage are registered with this page only on
			// Android.
			if (Device.RuntimePlatform != Device.Android)
				return;

			if (Common.CoreStandard.Helpers.Settings.ConnectToScanner)
			{
				var bluetoothScannerProvider = DependencyService.Get<IBluetoothScannerProvider>();
				if (bluetoothScannerProvider == null)
					for (var i = 0; i < 3; i++)
					{
						bluetoothScannerProvider = DependencyService.Get<IBluetoothScannerProvider>();
						if (bluetoothScannerProvider != null)
							break;
					}

				bluetoothScannerProvider?.SetPageId(Id);
			}

			ProviderToScanningPage.SetPageId(Id);
		}

		protected override void OnLoaded()
		{
			// Applies the texts stored in the pending list, then starts a new list so a later load
			// does not assign them again.
			foreach (var entry in _contextHelpEntriesToInitialize)
			{
				entry.Item1.Text = entry.Item2;
			}

			_contextHelpEntriesToInitialize = new List<(ContextHelpEntry, string)>();
			base.OnLoaded();
		}

		/// <summary>
		/// Fields flagged Remember store their last value in App.MemorizedItemFields under the
		/// upper-cased alias, or code when it has none.
		/// </summary>
		private void tryRememberField(string fieldName, object value)
		{
			// Only the first field that has Remember set and whose resolved key matches counts.
			// Nothing is stored when ContentFields is null or no such field exists.
			var fieldToRemind = ViewModel.ContentFields?.Values.FirstOrDefault(f => f.Remember && Text.CompareEx((string.IsNullOrEmpty(f.FieldsAlias) ? f.Code : f.FieldsAlias).ToUpper(), fieldName));
			if (fieldToRemind != null)
				App.MemorizedItemFields[fieldName.ToUpper()] = value;
		}

		private async void setFields(ItemViewModel itemViewModel)
		{
			var contentFields = itemViewModel.ContentFields;
			if (!contentFields.Any())
				return;
			var itemContent = itemViewModel.Content;

			// A default value beginning with "=" makes the page reload the field definitions from
			// the server and re-key them by upper-cased alias or code. Two fields resolving to one
			// key make ToDictionary throw.
			if (contentFields.Values.ToList().FirstOrDefault(f =>
					!string.IsNullOrEmpty(Convert.ToString(f.DefaultValue)) &&
					Convert.ToString(f.DefaultValue).StartsWith("=")) != null)
			{
				var actualContentFieldsResult =
					await WebRequestsService.GetActualContentFields(ViewModel.ProcessType, ViewModel.Type);

				contentFields = actualContentFieldsResult.ContentFields.ToDictionary(
					f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
			}

			// The OR converter gets only the IsBusy binding below, so the loading indicator runs
			// exactly while the view model is busy.
			var activityIndicatorBinding = new MultiBinding { Converter = new MultiBoolOrConverter() };
			var fieldIteration = 0;
			// numberScan goes up by one with every child added to ItemsGrid, so it always equals
			// the index of the last child added. Each visible field takes two rows, labelRow and
			// dataRow. A switch uses only labelRow and takes one back from fieldIteration.
			// Example: date, switch, text give a date label in row 0 and the date in row 1, the
			// switch in row 2, and the text in row 4, five rows in all.
			var numberScan = -1;
			foreach (var contentField in contentFields.Values)
			{
				var fieldName = !string.IsNullOrEmpty(contentField.FieldsAlias)
					? contentField.FieldsAlias.ToUpper()
					: contentField.Code.ToUpper();
				DataType type;
				// Type codes that are not listed become Default, which gets a caption label plus a
				// plain text editor.
				switch (contentField.Type)
				{
					case "N":
						type = DataType.NumericEntry;
						break;
					case "S":
						type = DataType.TextEntry;
						break;
					case "D":
						type = DataType.DatePicker;
						break;
					case "C":
						type = DataType.Switch;
						break;
					case "A":
						type = DataType.AutoComplete;
						break;
					case "E":
						type = DataType.Expression;
						break;
					case "M":
						type = DataType.MultiSelection;
						break;
					default:
						type = DataType.Default;
						break;
				}

				// Hidden fields are skipped before they get rows, a queue entry or an index.
				if (contentField.VisibleOnEdit == false)
					continue;
				// Only enabled fields that allow scanning and map to text or autocomplete controls
				// join a prefix queue, in the order they appear here.
				if (contentField.Enabled && contentField.CanScanQr)
				{
					if (type == DataType.TextEntry || type == DataType.AutoComplete)
					{
						var prefix = contentField.BarcodePrefix;
						if (string.IsNullOrEmpty(prefix))
							prefix = _emptyPrefix;
						if (_queuesByPrefixes.TryGetValue(prefix, out var queue))
						{
							queue.Enqueue(contentField);
						}
						else
						{
							queue = new Queue<ContentField>();
							queue.Enqueue(contentField);
							_queuesByPrefixes[prefix] = queue;
						}
					}
				}

				object fieldValue;
				// Reads the stored value. If there is none, a default for the type is stored in
				// Content and returned.
				getContentFieldValue(itemViewModel, fieldName, type, out fieldValue);
				var labelRow = fieldIteration;
				// Text, numeric and expression fields get no separate label, because their input
				// layout shows the caption as a hint.
				if (type == DataType.Default || type == DataType.AutoComplete || type == DataType.DatePicker || type == DataType.MultiSelection)
				{
					if (type != DataType.NumericEntry && type != DataType.TextEntry && type != DataType.Expression)
					{
						var fieldInfoLabel = new Label
						{
							Text = contentField.DisplayName,
							TextColor = contentField.Required ? Color.FromHex("#820A47") : Color.Black,
							BackgroundColor = type == DataType.Switch && contentField.Required && contentField.Enabled
							? Color.FromHex("#FFEAEA")
							: Color.Transparent
						};

						ItemsGrid.Children.Add(fieldInfoLabel, 0, labelRow);
						numberScan += 1;
					}
				}

				var fieldPlaceHolder = contentField.DefaultValue;
				if (App.MemorizedItemFields == null)
					App.MemorizedItemFields = new Dictionary<string, object>();
				// When adding, the field's DefaultValue comes first, then the value memorized in
				// App.MemorizedProcessFields, then the type default.
				if (itemViewModel.EditMode == Settings.EditMode.Add)
				{
					if (fieldPlaceHolder != null)
						fieldValue = fieldPlaceHolder;
					else if (!App.MemorizedProcessFields.TryGetValue(fieldName, out fieldValue) || fieldValue == null)
						getContentFieldValue(itemViewModel, fieldName, type, out fieldValue);
				}

				// Controls are disabled in view mode and for fields marked disabled.
				var isEnabled = itemViewModel.EditMode != Settings.EditMode.View && contentField.Enabled;
				var dataRow = fieldIteration + 1;
				if (type == DataType.NumericEntry || type == DataType.AutoComplete || type == DataType.TextEntry || type == DataType.Default || type == DataType.Expression)
				{
					AutoCompleteButton autoCompleteButton;
					Grid autoCompleteGrid;
					CustomEntry customEntry = null;
					CustomEditor customEditor = null;
					// The autocomplete button fills the star column, and the clear button, when
					// present, takes the auto-width column.
					if (type == DataType.AutoComplete)
					{
						autoCompleteGrid = new Grid
						{
							ColumnDefinitions = new ColumnDefinitionCollection
							{
								new ColumnDefinition { Width = GridLength.Star },
								new ColumnDefinition { Width = GridLength.Auto }
							},
							RowSpacing = 0,
							ColumnSpacing = 0,
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand
						};

						var isRequired = contentField.Required;
						ViewModel.AutoCompleteContent.TryGetValue(fieldName, out var autoCompleteContentValue);
						var currentAutoCompleteValueStr = Convert.ToString(autoCompleteContentValue);
						// For a single-value field with nothing shown yet, the server is asked
						// with an empty search. Its best match is used, or the only value when
						// exactly one comes back. The code and the name are stored.
						if (contentField.SetSingleValue && string.IsNullOrEmpty(currentAutoCompleteValueStr))
						{
							var requestResult = await ContextHelpRepository.CallItemMethod(itemViewModel.Item, contentField.Code, string.Empty);
							AutoCompleteRequestResult autoCompleteRequestResult = requestResult;
							var values = autoCompleteRequestResult.Values;
							if (values != null)
							{
								var requestResultAutoCompleteResult = autoCompleteRequestResult.MostSuitableValue;
								if (requestResultAutoCompleteResult == null && values.Count == 1)
									requestResultAutoCompleteResult = values.FirstOrDefault();

								if (requestResultAutoCompleteResult != null)
								{
									ViewModel.Content[fieldName] = requestResultAutoCompleteResult.Code;
									ViewModel.AutoCompleteContent[fieldName] = requestResultAutoCompleteResult.Name;
									currentAutoCompleteValueStr = requestResultAutoCompleteResult.Name;
								}
							}
						}

						autoCompleteButton = new AutoCompleteButton
						{
							FieldName = fieldName,
							FieldCaption = contentField.DisplayName,
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalTextAlignment = TextAlignment.Center,
							HorizontalTextAlignment = TextAlignment.Start,
							BackgroundColor = Color.White,
							ImageSource = "play_r.png",
							HeightRequest = 50,
							ShowIcon = true,
							CornerRadius = 5,
							FontSize = 16,
							TextColor = isEnabled ? isRequired ? Color.FromHex("#820A47") : Color.Black : Color.DarkGray,
							BorderColor = isEnabled ? isRequired ? Color.FromHex("#820A47") : Color.Black : Color.DarkGray,
							BorderWidth = 1,
							ImageAlignment = Syncfusion.XForms.Buttons.Alignment.Right,
							IsEnabled = isEnabled,
							IsRequired = isRequired,
							Text = string.IsNullOrEmpty(currentAutoCompleteValueStr) ? string.Empty : currentAutoCompleteValueStr
						};

						if (_isTablet)
						{
							autoCompleteButton.HeightRequest = 75;
						}

						// Opens the picker page. Selecting a value writes its name to the button
						// and its code and name to the content dictionaries. CheckValid runs the
						// server check only for fields that need it.
						autoCompleteButton.Clicked += (sender, e) =>
						{
							using (new Refreshing(this.ViewModel))
							{
								Navigation.SmartPush(new NewAutoCompletePage(new NewAutoCompleteViewModel
								{
									Item = itemViewModel.Item,
									FieldName = fieldName,
									FieldValue = Convert.ToString(fieldValue),
									PageTitle = contentField.DisplayName,
									IsScanCode = contentField.CanScanQr,
									AfterTapped = autoCompleteObject =>
									{
										// Objects that are not AutoCompleteValue are ignored. The
										// callback returns null either way.
										if (!(autoCompleteObject is AutoCompleteValue autoCompleteValue))
											return null;
										autoCompleteButton.Text = autoCompleteValue.Name;

										ViewModel.Content[fieldName] = autoCompleteValue.Code;
										ViewModel.AutoCompleteContent[fieldName] = autoCompleteValue.Name;
										return null;
									},
									CheckValid = async autoCompleteObject =>
									{
										var result = !contentField.NeedCheckValue ||
													 await CheckAutocompleteFieldValidAsync(autoCompleteObject, autoCompleteButton, this.ViewModel,
														 fieldName);
										return result;
									},

									ScanCodeClicked = barcode =>
									{
										// Returns true at once; the barcode lookup and the update
										// of the button finish later on the main thread.
										Device.BeginInvokeOnMainThread(async () =>
										{
											var requestResult = await checkBarcodeValue(fieldName, barcode);
											var mostSuitableValue = requestResult?.MostSuitableValue;
											if (mostSuitableValue == null)
											{
												UserDialogs.Instance.Toast(String.Format("Значение по коду \"{0}\" не найдено!", barcode));
												autoCompleteButton.Text = string.Empty;
												ViewModel.Content[fieldName] = string.Empty;
												ViewModel.AutoCompleteContent[fieldName] = string.Empty;
											}
											else
											{
												autoCompleteButton.Text = mostSuitableValue.Name;
												ViewModel.Content[fieldName] = mostSuitableValue.Code;
												ViewModel.AutoCompleteContent[fieldName] = mostSuitableValue.Name;

												var contentToChange = requestResult.ContentToChange;
												var autoCompleteContentToChange = requestResult.AutoCompleteContentToChange;
												if (contentToChange != null && contentToChange.Any() ||
													autoCompleteContentToChange != null && autoCompleteContentToChange.Any())
													actualizeContent(contentToChange, autoCompleteContentToChange);
											}
										});

										return true;
									}
								}), true);
							}
						};

						autoCompleteGrid.Children.Add(autoCompleteButton, 0, 0);
						if (isEnabled)
						{
							var clearImageButton = new ExtendedButton
							{
								ImageSource = "ic_action_discard.png",
								BackgroundColor = Color.Transparent,
								HeightRequest = 48,
								WidthRequest = 48,
								IsVisible = isEnabled,
								IsEnabled = isEnabled,
								VerticalOptions = LayoutOptions.CenterAndExpand,
								HorizontalOptions = LayoutOptions.EndAndExpand
							};

							// Clearing only blanks the button text; actualizeFields later turns a
							// blank button into empty content. When the field needs a check, the
							// server check runs without a toast, and a rejection restores the old
							// text.
							clearImageButton.Clicked += (sender, args) =>
							{
								if (ViewModel.IsBusy || !isEnabled)
									return;

								using (new Busy(ViewModel))
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										var smth = autoCompleteGrid.Children[0];
										if (smth is AutoCompleteButton wideBlueButton)
										{
											var oldValue = wideBlueButton.Text;
											wideBlueButton.Text = string.Empty;
											if (contentField.NeedCheckValue)
											{
												var result = await CheckFieldValid(wideBlueButton, false);
												if (!result)
													wideBlueButton.Text = oldValue;
											}
										}
									});
								}
							};
							autoCompleteGrid.Children.Add(clearImageButton, 1, 0);
						}

						ItemsGrid.Children.Add(autoCompleteGrid, 0, dataRow);
						// Recorded right after the add, so it is this wrapper grid's index in
						// ItemsGrid.Children.
						var acIndex = ItemsGrid.Children.Count - 1;
						_fieldCodeIndexPairs.Add(fieldName, acIndex);
						numberScan += 1;
					}
					else
					{
						// Numeric fields become single-line CustomEntry controls. Text, default
						// and expression fields become auto-sizing CustomEditor controls.
						if (type == DataType.NumericEntry)
						{
							var customNumberEntry = new CustomEntry
							{
								Name = fieldName,
								Text = Convert.ToString(fieldValue),
								IsRequired = contentField.Required,
								DefaultValue = contentField.DefaultValue,
								Type = type,
								Placeholder = contentField.DisplayName,
								Keyboard = type == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text,
								Length = contentField.Length,
								IsVisible = contentField.VisibleOnEdit,
								VerticalOptions = LayoutOptions.EndAndExpand,
								IsEnabled = isEnabled
							};
							customEntry = customNumberEntry;

						}
						else
						{
							var customTextEntry = new CustomEditor
							{
								Name = fieldName,
								Text = Convert.ToString(fieldValue),
								IsRequired = contentField.Required,
								DefaultValue = contentField.DefaultValue,
								Type = type,
								Placeholder = contentField.DisplayName,
								Keyboard = type == DataType.NumericEntry ? Keyboard.Numeric : Keyboard.Text,
								Length = contentField.Length,
								IsVisible = contentField.VisibleOnEdit,
								VerticalOptions = LayoutOptions.EndAndExpand,
								IsEnabled = isEnabled,
								AutoSize = EditorAutoSizeOption.TextChanges
							};
							customEditor = customTextEntry;
						}

						if (customEntry != null)
						{
							// Attaches customContentFieldTextChanged, which enforces the length
							// and decimal precision on each keystroke.
							if (contentField.Length > 0 || type == DataType.NumericEntry)
							{
								customEntry.Precision = contentField.Precision;
								customEntry.TextChanged += customContentFieldTextChanged;
							}
						}

						// Entries and editors that need a check are validated on the server when
						// they lose focus.
						if (contentField.NeedCheckValue)
						{
							if (customEntry != null)
								customEntry.Unfocused += (sender, args) => CheckFieldValid(customEntry);
							else if (customEditor != null)
								customEditor.Unfocused += (sender, args) => CheckFieldValid(customEditor);
						}

						if (contentField.Enabled)
						{
							if (type == DataType.TextEntry)
							{
								// Focusing an editor rotates its prefix queue until this field is
								// at the head, so the next scan fills it. Queue [A, B, C] with C
								// focused becomes [C, A, B]. The Contains check keeps the loop
								// from running forever when the field is not queued.
								customEditor.Focused += (sender, args) =>
								{
									var prefix = string.IsNullOrEmpty(contentField.BarcodePrefix)
									? _emptyPrefix
									: contentField.BarcodePrefix;
									if (!_queuesByPrefixes.TryGetValue(prefix, out var queue) || queue == null ||
									 !queue.Any())
									return;
									var comparer = new ContentFieldComparer();
									if (!queue.Contains(contentField, comparer))
									return;
									while (!comparer.Equals(queue.Peek(), contentField))
									{
										var field = queue.Dequeue();
										queue.Enqueue(field);
									}
								};
							}
						}

						Common.CoreStandard.Controls.ImageButton clearButton = null;
						if (contentField.CanScanQr)
						{
							// clearButton holds the barcode scan button that is shown inside the
							// input layout.
							clearButton = new Common.CoreStandard.Controls.ImageButton
							{
								Image = (FileImageSource)"barcode.png",
								BackgroundColor = Color.Transparent,
								HeightRequest = 48,
								WidthRequest = 48,
								IsVisible = isEnabled || contentField.AllowScanWithoutEntry,
								IsEnabled = isEnabled || contentField.AllowScanWithoutEntry,
								ImageAspect = Aspect.AspectFit,
								VerticalOptions = LayoutOptions.FillAndExpand,
								HorizontalOptions = LayoutOptions.FillAndExpand
							};

							// Because numberScan is the index of the last child added, numberScan
							// + 1 is the index this field's SfTextInputLayout gets when it is
							// added below. For a first field, -1 + 1 gives 0.
							var scanIndex = numberScan + 1;
							clearButton.Clicked += (sender, args) =>
							{
								if (ViewModel.IsBusy || (!isEnabled && !contentField.AllowScanWithoutEntry))
									return;

								using (new Busy(ViewModel))
								{
									// Asks the scanner, through the messaging center, for a code.
									// The callback ignores empty results and writes the code into
									// the editor at scanIndex. It shows a toast when that control
									// cannot take scanned text.
									MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode",
										new Action<string>(scanResult =>
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												if (string.IsNullOrEmpty(scanResult))
													return;
												var textInputLayout = ItemsGrid.Children[scanIndex] as SfTextInputLayout;
												
												var editor = textInputLayout?.InputView;

												if (editor != null)
												{
													if (!(editor is IExtendedCustomField fieldForScan))
													{
														UserDialogs.Instance.Toast(WmsResources.CannotScanQrForField);
														return;
													}
													fieldForScan.FieldText = scanResult;
													if (contentField.NeedCheckValue)
														CheckFieldValid(fieldForScan);
												}
												else
												{
													UserDialogs.Instance.Toast(WmsResources.CannotScanQrForField);
												}
											});
										}));
								}
							};
						}

						var customInputLayout = new SfTextInputLayout
						{
							ReserveSpaceForAssistiveLabels = false,
							Hint = contentField.DisplayName,
							IsEnabled = isEnabled || contentField.AllowScanWithoutEntry,
							ContainerType = ContainerType.Outlined,
							VerticalOptions = LayoutOptions.End,
							UnfocusedColor = Color.Black,
							Padding = isEnabled && contentField.Required ? new Thickness(0, 0, 0, 1) : 1
						};

						if (_isTablet)
						{
							customInputLayout.InputViewPadding = new Thickness(0, 20, 0, 4);
						}

						if (customEntry != null)
							customInputLayout.InputView = customEntry;
						else if (customEditor != null)
						{
							// Scan-only text fields cannot be typed into; their value comes only
							// from the scan button.
							if (contentField.AllowScanWithoutEntry)
								customEditor.IsEnabled = false;
							customInputLayout.InputView = customEditor;
						}

						if (contentField.CanScanQr)
						{
							customInputLayout.TrailingView = clearButton;
						}

						FieldTuner.SetBorderForRequiredField(contentField, customInputLayout);
						ItemsGrid.Children.Add(customInputLayout, 0, dataRow);
						var fieldIndex = ItemsGrid.Children.Count - 1;
						_fieldCodeIndexPairs.Add(fieldName, fieldIndex);
						numberScan += 1;
					}
				}


				if (type == DataType.MultiSelection)
				{
					// The stored value is a JSON array of item ids. Stored ["1","3"] preselects
					// the options whose Id is "1" or "3".
					var contextContent = new MultiSelectionContent(contentField.MultiSelectionContent);
					var contextItems = contextContent.MultiItemCollection;

					itemContent.TryGetValue(fieldName, out object selectedValues);
					var originallySelectedItems = new ObservableCollection<MultiSelectionItem>();
					if (selectedValues != null)
					{
						var selectedValuesList = JsonConvert.DeserializeObject<List<string>>(Convert.ToString(selectedValues));
						if (selectedValuesList != null && selectedValuesList.Any())
						{
							foreach (var item in contextItems)
							{
								if (selectedValuesList.Contains(item.Id))
									originallySelectedItems.Add(item);
							}
						}
					}

					var comboBox = new ExtendedComboBox
					{
						Name = fieldName,
						IndicatorText = contentField.DisplayName,
						TextColor = Color.Transparent,
						IsRequired = contentField.Required,
						IsEnabled = contentField.Enabled,
						HeightRequest = 48,
						DropDownItemHeight = 50,
						MultiSelectMode = MultiSelectMode.Default,
						IsSelectedItemsVisibleInDropDown = false,
						BindingContext = contextContent,
						DataSource = contextItems,
						DisplayMemberPath = "Name"
					};

					if (originallySelectedItems.Any())
						comboBox.SelectedItem = originallySelectedItems;

					ItemsGrid.Children.Add(comboBox, 0, dataRow);
					var comboIndex = ItemsGrid.Children.Count - 1;
					_fieldCodeIndexPairs.Add(fieldName, comboIndex);
					numberScan += 1;
				}

				if (type == DataType.DatePicker)
				{
					// Columns hold the date picker and the optional time picker at equal width,
					// plus the clear button at auto width.
					var dateTimeGrid = new Grid
					{
						ColumnDefinitions = new ColumnDefinitionCollection
						{
							new ColumnDefinition { Width = GridLength.Star },
							new ColumnDefinition { Width = GridLength.Star },
							new ColumnDefinition { Width = GridLength.Auto }
						},
						RowSpacing = 0,
						ColumnSpacing = 0,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand
					};

					// Unparsable values and DateTime.MinValue both give an empty picker.
					var nullableDate = DateTime.TryParse(fieldValue?.ToString(), out var parsedDate) && parsedDate != DateTime.MinValue
						? parsedDate
						: (DateTime?)null;

					var customDatePicker = new CustomDatePicker
					{
						Name = fieldName,
						NullableDate = nullableDate,
						IsRequired = contentField.Required,
						DefaultValue = contentField.DefaultValue,
						Type = type,
						IsVisible = contentField.VisibleOnEdit,
						IsEnabled = contentField.Enabled & isEnabled,
						HorizontalOptions = LayoutOptions.Start,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = (Xamarin.Forms.Application.Current.MainPage.Width - 48 - 30) * 0.6,
						WasCleaned = !nullableDate.HasValue,
						TextColor = Device.RuntimePlatform == "UWP" && !nullableDate.HasValue ? Color.Transparent : isEnabled ? contentField.Required ? Color.FromHex("#820A47") : Color.Black : Color.DarkGray
					};

					if (_isTablet)
					{
						customDatePicker.FontSize = 20;
						customDatePicker.HeightRequest = 60;
					}

					customDatePicker.Focused += customDateFieldFocused;
					dateTimeGrid.Children.Add(customDatePicker, 0, 0);
					// A time picker is added only when the field has a DateTimeFormat, and its
					// name is "Time_" followed by the field name.
					if (contentField.DateTimeFormat != default)
					{
						var customTimePicker = new CustomTimePicker
						{
							Name = "Time_" + fieldName,
							IsRequired = contentField.Required,
							DefaultValue = contentField.DefaultValue,
							Type = type,
							IsVisible = contentField.VisibleOnEdit,
							IsEnabled = contentField.Enabled & isEnabled,
							HorizontalOptions = LayoutOptions.Start,
							VerticalOptions = LayoutOptions.Center,
							WidthRequest = (Xamarin.Forms.Application.Current.MainPage.Width - 48 - 30) * 0.3,
							NullableTime = nullableDate?.TimeOfDay,
							TextColor = Device.RuntimePlatform == "UWP" && !nullableDate.HasValue
								? Color.Transparent : isEnabled
								? contentField.Required ? Color.FromHex("#820A47") : Color.Black
								: Color.DarkGray
						};

						if (_isTablet)
						{
							customTimePicker.FontSize = 20;
							customTimePicker.HeightRequest = 60;
						}

						// Choosing a time makes the date visible again and fills in today's date
						// when none is set.
						customTimePicker.PropertyChanged += (sender, args) =>
						{ 
							if (args.PropertyName != "Time")
								return;
							if (!(sender is CustomTimePicker timePicker))
								return;
							customDatePicker.WasCleaned = false;
							customDatePicker.TextColor = Color.Black;
							if (!customDatePicker.NullableDate.HasValue)
								customDatePicker.NullableDate = DateTime.Now.Date;
						};
						dateTimeGrid.Children.Add(customTimePicker, 1, 0);
					}

					if (isEnabled)
					{
						var clearImageButton = new ExtendedButton
						{
							ImageSource = "ic_action_discard.png",
							BackgroundColor = Color.Transparent,
							HeightRequest = 48,
							WidthRequest = 48,
							IsVisible = isEnabled,
							IsEnabled = isEnabled,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							HorizontalOptions = LayoutOptions.EndAndExpand
						};

						// Clearing resets the time to midnight and the date to null and sets
						// WasCleaned. On UWP the text is also hidden by making it transparent.
						clearImageButton.Clicked += (sender, args) =>
						{
							if (ViewModel.IsBusy || !isEnabled)
								return;

							using (new Busy(ViewModel))
							{
								if (contentField.DateTimeFormat != default)
								{
									var timeTimePicker = dateTimeGrid.Children[1] as CustomTimePicker;
									if (timeTimePicker != null)
										timeTimePicker.NullableTime = DateTime.MinValue.TimeOfDay;
									var datePicker = dateTimeGrid.Children[0] as CustomDatePicker;
									if (datePicker != null)
									{
										datePicker.NullableDate = null;
										datePicker.WasCleaned = true;
										if (Device.RuntimePlatform == "UWP")
										{
											datePicker.TextColor = Color.Transparent;
										}
									}
								}
								else
								{
									var datePicker = dateTimeGrid.Children[0] as CustomDatePicker;
									if (datePicker != null)
									{
										datePicker.NullableDate = null;
										datePicker.WasCleaned = true;
										if (Device.RuntimePlatform == "UWP")
										{
											datePicker.TextColor = Color.Transparent;
										}
									}
								}
							}
						};
						dateTimeGrid.Children.Add(clearImageButton, 2, 0);
					}

					ItemsGrid.Children.Add(dateTimeGrid, 0, dataRow);
					var dateIndex = ItemsGrid.Children.Count - 1;
					_fieldCodeIndexPairs.Add(fieldName, dateIndex);
					numberScan += 1;
				}

				if (type == DataType.Switch)
				{
					// Checked when the value parses as a number above zero or as a boolean true.
					// "1" and "True" check the box; "0" and "abc" do not.
					double fieldValueDouble = 0d;
					var fieldValueBool = false;
					if (fieldValue != null)
					{
						double.TryParse(fieldValue.ToString(), out fieldValueDouble);
						bool.TryParse(fieldValue.ToString(), out fieldValueBool);
					}

					var customSfCheckBox = new CustomSfCheckBox
					{
						Name = fieldName,
						IsChecked = fieldValueDouble > 0 | fieldValueBool,
						IsVisible = contentField.VisibleOnEdit,
						IsEnabled = contentField.Enabled,
						DefaultValue = contentField.DefaultValue,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						Margin = new Thickness(0d,5d,10d,5d),
						Text = contentField.DisplayName,
						TextColor = contentField.Required ? Color.FromHex("#820A47") : Color.Black,
						BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#FFEAEA") : Color.Transparent
					};

					if (contentField.NeedCheckValue)
						customSfCheckBox.StateChanged += async (sender, args) =>
						{
							if(string.IsNullOrEmpty(_fieldCode) || _fieldCode == customSfCheckBox.Name)
								await CheckFieldValid(customSfCheckBox);
						};

					// The switch goes on labelRow, and the decrement with the +2 below means it
					// uses one row.
					ItemsGrid.Children.Add(customSfCheckBox, 0, labelRow);
					var switchIndex = ItemsGrid.Children.Count - 1;
					_fieldCodeIndexPairs.Add(fieldName, switchIndex);
					numberScan += 1;
					fieldIteration -= 1;

				}

				fieldIteration += 2;
			}

			// One auto-height row for every row index handed out above.
			for (int i = 0; i < fieldIteration; ++i)
			{
				ItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}

			activityIndicatorBinding.Bindings.Add(new Binding("IsBusy", BindingMode.OneWay, source: ViewModel));

			LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty, activityIndicatorBinding.ProvideValue(LoadingIndicator));
		}

		/// <summary>
		/// Returns null when the server gives no values, which callers treat like having no best
		/// match.
		/// </summary>
		private async Task<AutoCompleteRequestResult> checkBarcodeValue(string fieldName, string barcode)
		{
			var requestResult = await ContextHelpRepository.CallItemMethod(ViewModel.Item, fieldName, barcode);
			if (requestResult.Values == null || requestResult.Values.Count == 0)
			{
				return null;
			}
			return requestResult;
		}

		/// <summary>
		/// Finds the field name from the control. Only one check runs at a time: it claims
		/// _fieldCode, and any other field asking while it is held gets false without a server
		/// call. On success, server-changed values are pushed back into the controls and the claim
		/// is released. On failure the claim stays, which blocks saving and other checks until this
		/// field passes.
		/// </summary>
		protected override async Task<bool> CheckFieldValid(object customObject, bool showMessage = true)
		{
			if (customObject is null)
				return true;

			var fieldName = string.Empty;
			if (customObject is ICustomField field)
				fieldName = field.Name;
			else if (customObject is AutoCompleteButton autoComplete)
				fieldName = autoComplete.FieldName;
			// Checkboxes are named through CustomSfCheckBox only when the earlier casts found no
			// name.
			if (string.IsNullOrEmpty(fieldName))
				if (customObject is CustomSfCheckBox customCheckBox)
					fieldName = customCheckBox.Name;
			if (string.IsNullOrEmpty(fieldName))
				return true;

			if (_fieldCode == fieldName || _fieldCode == null)
			{
				_fieldCode = fieldName;
				// saveContent false gathers values without changing the view model and skips
				// missing required fields instead of failing.
				var changedThisItem = actualizeFields(ItemsGrid, false);
				if (changedThisItem is null)
					return true;
				var itemFieldValueRequestResult = await WebRequestsService.CheckItemFieldValue(changedThisItem, fieldName);

				if (itemFieldValueRequestResult.Success)
				{
					var itemResultStatusItem = itemFieldValueRequestResult.Item;
					// A successful response without an item or content shows an alert but still
					// accepts the value.
					if (itemResultStatusItem == null)
					{
						await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
						_fieldCode = null;
						return true;
					}

					var rsContent = itemResultStatusItem.Content;
					if (rsContent == null || !rsContent.Any())
					{
						await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
						_fieldCode = null;
						return true;
					}

					foreach (var content in itemResultStatusItem.Content)
					{
						// Only keys whose returned value differs from the value sent are pushed
						// back into controls.
						if (content.Value == changedThisItem.Content[content.Key])
							continue;

						foreach (var rowElement in ItemsGrid.Children)
						{
							if (rowElement is SfTextInputLayout textInputLayout)
							{
								var smth = textInputLayout.InputView;
								if (smth is IExtendedCustomField entryCustomField)
								{
									if (Text.CompareEx(entryCustomField.Name, content.Key))
									{
										Device.BeginInvokeOnMainThread(delegate
										{
											entryCustomField.FieldText = content.Value.ToString();
										});
									}
								}
							}

							if (rowElement is CustomSfCheckBox checkBox)
							{
								if (Text.CompareEx(checkBox.Name, content.Key))
								{
									double fieldValueDouble = 0d;
									var fieldValueBool = false;
									double.TryParse(content.Value.ToString(), out fieldValueDouble);
									bool.TryParse(content.Value.ToString(), out fieldValueBool);
									checkBox.IsChecked = fieldValueDouble > 0 | fieldValueBool;
								}
							}

							if (rowElement is Grid grid)
							{
								foreach (var element in grid.Children)
								{
									if (element is AutoCompleteButton autoCompleteButton)
									{
										// Autocomplete buttons change only when the response's
										// AutoCompleteContent has a display text for the key.
										if (Text.CompareEx(autoCompleteButton.FieldName, content.Key) &&
											itemResultStatusItem.AutoCompleteContent != null &&
											itemResultStatusItem.AutoCompleteContent.TryGetValue(content.Key, out var autoCompleteValue))
											autoCompleteButton.Text = Text.Convert(autoCompleteValue);
									}
								}
							}
						}
					}

					_fieldCode = null;
					return true;
				}

				// Uses a default message when the server gives none.
				if (string.IsNullOrEmpty(itemFieldValueRequestResult.ErrorMessage))
				{
					itemFieldValueRequestResult.ErrorMessage = WmsResources.IncorrectValue;
				}

				if (showMessage)
					UserDialogs.Instance.Toast(itemFieldValueRequestResult.ErrorMessage);

				// Only entries and editors get focus back; buttons and checkboxes do not.
				if (customObject is InputView inputView)
					inputView.Focus();
				return false;
			}

			return false;
		}

		/// <summary>
		/// Finds the focused editor inside the input layouts and runs the server check for each
		/// field whose Code exactly equals the editor's name and that needs a check.
		/// </summary>
		private async Task checkFocusedField(ItemViewModel itemViewModel)
		{
			foreach (var element in ItemsGrid.Children)
			{
				if (element is SfTextInputLayout textInputLayout)
				{
					var editor = textInputLayout.InputView;
					if (editor != null)
					{
						string editorName = (editor as ICustomField)?.Name;
						if (editor.IsFocused)
						{
							foreach (var f in itemViewModel.ContentFields.Values)
							{
								if (editorName == f.Code && f.NeedCheckValue)
								{
									await CheckFieldValid(editor);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Focusing a date picker shows its text in black and clears the cleaned flag.
		/// </summary>
		private void customDateFieldFocused(object sender, FocusEventArgs e)
		{
			if (!(sender is CustomDatePicker customDatePicker))
				return;
			customDatePicker.WasCleaned = false;
			customDatePicker.TextColor = Color.Black;
		}

		/// <summary>
		/// Applies dependent values returned by the server. Only keys already present in the view
		/// model dictionaries are taken, and then matching controls are updated. Dates must be
		/// DateTime values and text values must be strings; other types give no date change or a
		/// null text.
		/// </summary>
		private void actualizeContent(Dictionary<string, object> contentToChange,
			Dictionary<object, object> autoCompleteContentToChange)
		{
			var changedContent = new Dictionary<string, object>();
			if (contentToChange != null)
			{
				foreach (var keyValuePair in contentToChange)
				{
					if (ViewModel.Content.ContainsKey(keyValuePair.Key))
					{
						ViewModel.Content[keyValuePair.Key] = keyValuePair.Value;
						changedContent[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}

			var changedAutocompleteContent = new Dictionary<object, object>();
			if (autoCompleteContentToChange != null)
			{
				foreach (var keyValuePair in autoCompleteContentToChange)
				{
					if (ViewModel.AutoCompleteContent.ContainsKey(keyValuePair.Key))
					{
						ViewModel.AutoCompleteContent[keyValuePair.Key] = keyValuePair.Value;
						changedAutocompleteContent[keyValuePair.Key] = keyValuePair.Value;
					}
				}
			}

			foreach (var element in ItemsGrid.Children)
			{
				if (element is Grid grid)
				{
					foreach (var grindElement in grid.Children)
					{
						if (grindElement is CustomDatePicker customDatePicker)
						{
							var fieldName = string.IsNullOrWhiteSpace(customDatePicker.Name) ? string.Empty : customDatePicker.Name;
							if(!string.IsNullOrWhiteSpace(fieldName) && changedContent.ContainsKey(fieldName))
							{
								var datetime = changedContent[fieldName] as DateTime?;
								if (datetime.HasValue)
								{
									customDatePicker.NullableDate = datetime;
									// The time picker is found by a name containing the field
									// name, which matches the "Time_" + name given in setFields.
									if (grid.Children.FirstOrDefault(c => c is CustomTimePicker && ((CustomTimePicker)c).Name.Contains(fieldName)) is CustomTimePicker timePicker)
									{
										timePicker.NullableTime = (datetime.Value).TimeOfDay;
									}
								}
							}

							continue;
						}

						if (grindElement is AutoCompleteButton autoCompleteButton)
						{
							var fieldName = autoCompleteButton.FieldName;
							if (changedAutocompleteContent.ContainsKey(fieldName))
							{
								changedAutocompleteContent.TryGetValue(fieldName, out var value);
								var stringValue = Convert.ToString(value);
								autoCompleteButton.Text = stringValue;
							}
						}
					}

					continue;
				}

				if (element is SfTextInputLayout textInputLayout)
				{
					if (!(textInputLayout.InputView is IExtendedCustomField fieldForScan))
						continue;
					var editorName = fieldForScan.Name;

					if (!changedContent.ContainsKey(editorName))
						continue;
					fieldForScan.FieldText = changedContent[editorName] as string;
				}

				if (element is CustomSfCheckBox customSfCheckBox)
				{
					var fieldName = customSfCheckBox.Name;
					if (!changedContent.ContainsKey(fieldName))
						continue;
					customSfCheckBox.IsChecked = (bool)changedContent[fieldName];
				}
			}
		}

		/// <summary>
		/// Starts from copies of Content and AutoCompleteContent and overlays each control's value.
		/// Required-field rules apply only while _connectionStatus is true: use the default value,
		/// skip when not saving, or alert and return null when saving. Only a save writes the
		/// result back to the view model.
		/// </summary>
		private Item actualizeFields(Grid grid, bool saveContent)
		{
			var content = new ObservableDictionary<string, object>();
			foreach (var field in ViewModel.Content)
				content[field.Key] = field.Value;
			var autoCompleteContent = new Dictionary<object, object>();
			if (ViewModel.AutoCompleteContent != null)
				foreach (var field in ViewModel.AutoCompleteContent)
					autoCompleteContent[field.Key] = field.Value;
			foreach (var element in grid.Children)
			{
				if (element is Grid _grid)
				{
					foreach (var gridElement in _grid.Children)
					{
						if (gridElement is CustomDatePicker customDatePicker)
						{
							var fieldName = string.IsNullOrWhiteSpace(customDatePicker.Name) ? string.Empty : customDatePicker.Name;
							var datetime = customDatePicker.NullableDate;
							if (datetime.HasValue)
							{
								// Combines the picked date with the time picker's time. Date D at
								// 00:00 plus 14:30 gives D at 14:30.
								var timePicker = _grid.Children.FirstOrDefault(c => c is CustomTimePicker && ((CustomTimePicker)c).Name.Contains(fieldName)) as CustomTimePicker;
								var timeSpan = timePicker?.NullableTime;
								if (timeSpan.HasValue)
								{
									var newDateTime = datetime.Value.Date;
									datetime = newDateTime.Add(timeSpan.Value);
								}
							}

							// When the picker's base Date is DateTime.MinValue, a non-minimum
							// DefaultValue is used. A null default converts to MinValue and counts
							// as missing.
							if (customDatePicker.IsRequired && ((DatePicker)customDatePicker).Date == DateTime.MinValue && _connectionStatus)
							{
								if (Convert.ToDateTime(customDatePicker.DefaultValue) != DateTime.MinValue)
								{
									datetime = Convert.ToDateTime(customDatePicker.DefaultValue);
								}
								else
								{
									if (!saveContent)
									{
										continue;
									}
									var errorMessage = string.Format(WmsResources.RequiredField, fieldName);
									UserDialogs.Instance.Alert(errorMessage);
									return null;
								}
							}

							if (!string.IsNullOrWhiteSpace(fieldName))
							{
								// The value is remembered before the enabled test, so disabled
								// fields are memorized too. Only enabled or scan-only fields
								// overwrite the copied content.
								tryRememberField(fieldName, datetime);
								ViewModel.ContentFields.TryGetValue(fieldName, out var field);
								if (field != null && (field.Enabled || field.AllowScanWithoutEntry))
									content[fieldName] = datetime;
							}

							continue;
						}

						if (gridElement is AutoCompleteButton autoCompleteButton)
						{
							// Buttons showing text keep the code stored when the value was chosen.
							// Only blank buttons are handled here, either failing as required or
							// being cleared in both dictionaries.
							if (!string.IsNullOrEmpty(autoCompleteButton.Text))
								continue;
							var fieldName = autoCompleteButton.FieldName;
							var currentValue = string.Empty;
							if (autoCompleteButton.IsRequired && _connectionStatus)
							{
								var defaultValue = Convert.ToString(autoCompleteButton.DefaultValue);
								if (!string.IsNullOrEmpty(defaultValue))
								{
									content[autoCompleteButton.FieldName] = defaultValue;
									continue;
								}

								if (!saveContent)
								{
									continue;
								}
								var errorMessage = string.Format(WmsResources.RequiredField, autoCompleteButton.FieldCaption);
								UserDialogs.Instance.Alert(errorMessage);

								return null;
							}

							content[fieldName] = currentValue;
							autoCompleteContent[fieldName] = currentValue;
						}
					}

					continue;
				}

				if (element is SfTextInputLayout textInputLayout)
				{
					if (!(textInputLayout.InputView is IExtendedCustomField fieldForScan))
						continue;
					var entryResult = fieldForScan.FieldText;
					var fieldPlaceholder = fieldForScan.FieldPlaceholder;
					var displayName = string.IsNullOrWhiteSpace(fieldPlaceholder) ? string.Empty : fieldPlaceholder;

					var editorName = fieldForScan.Name;
					// A blank required editor takes its default value, and without one it fails
					// the save.
					if (fieldForScan.IsRequired && string.IsNullOrWhiteSpace(entryResult) && _connectionStatus)
					{
						var defaultValue = Convert.ToString(fieldForScan.DefaultValue);
						if (!string.IsNullOrEmpty(defaultValue))
						{
							entryResult = defaultValue;
						}
						else
						{

							if (!saveContent)
							{
								continue;
							}
							var errorMessage = string.Format(WmsResources.RequiredField, displayName);
							UserDialogs.Instance.Alert(errorMessage);

							return null;
						}
					}

					tryRememberField(editorName, entryResult);
					ViewModel.ContentFields.TryGetValue(editorName, out var field);
					// Names that are not in ContentFields are remembered but not written to the
					// content.
					if (field == null) continue;
					if (field.Enabled || field.AllowScanWithoutEntry)
					{
						content[editorName] = entryResult;
					}
				}

				if (element is ExtendedComboBox comboBox)
				{
					// Unless SelectedItem is an ObservableCollection<object>, the combo box is
					// skipped and its old stored value stays. Otherwise the selected ids are
					// stored as a list of strings.
					if (!(comboBox.SelectedItem is ObservableCollection<object> selectedItem))
						continue;

					var itemIds = new List<string>();
					foreach (var selected in selectedItem)
					{
						if(selected is MultiSelectionItem multiSelectionItem)
							itemIds.Add(multiSelectionItem.Id);
					}

					if(saveContent && comboBox.IsRequired && !itemIds.Any())
					{
						var errorMessage = string.Format(WmsResources.RequiredField, comboBox.IndicatorText);
						UserDialogs.Instance.Alert(errorMessage);

						return null;
					}
					content[comboBox.Name] = itemIds;
				}

				if (element is CustomSfCheckBox customSfCheckBox)
				{
					var fieldValue = customSfCheckBox.IsChecked;
					var itemName = customSfCheckBox.Name;
					if (!string.IsNullOrWhiteSpace(itemName))
					{
						tryRememberField(itemName, fieldValue);
						ViewModel.ContentFields.TryGetValue(itemName, out var field);
						// Checkbox values are written only for enabled fields; scan-only does not
						// count here.
						if (field != null && field.Enabled)
							content[itemName] = fieldValue;
					}
				}
			}

			if (saveContent)
			{
				ViewModel.Content = content;
				ViewModel.AutoCompleteContent = autoCompleteContent;
			}

			// A new item is returned in both modes, built from the view model plus the gathered
			// dictionaries.
			var item = new Item
			{
				Id = ViewModel.Id,
				DocumentId = ViewModel.DocumentId,
				AdditionalKeys = ViewModel.AdditionalKeys,
				ParentItemId = ViewModel.ParentItemId,
				QrCode = ViewModel.QrCode,
				TimeStamp = ViewModel.Time,
				Type = ViewModel.Type,
				ProcessType = ViewModel.ProcessType,
				Description = ViewModel.Description,
				DescriptionInGrid = ViewModel.DescriptionInGrid,
				Content = content,
				AutoCompleteContent = autoCompleteContent,
				StripHexColor = ViewModel.StripHexColor
			};

			return item;
		}

		private void getContentFieldValue(ItemViewModel itemViewModel, string fieldName,
			DataType type, out object fieldValue)
		{
			if (itemViewModel.Content == null)
				itemViewModel.Content = new ObservableDictionary<string, object>();

			// A date with a midnight time is kept as parsed; any other time goes through
			// ToLocalTime.
			if (itemViewModel.Content.TryGetValue(fieldName.ToUpper(), out var contentField))
			{
				if (type == DataType.DatePicker)
				{
					DateTime? dateTime = DateTime.TryParse(contentField?.ToString(), out DateTime validParsedDate) ?
						validParsedDate : (DateTime?)null;
					var time = new TimeSpan(0, 0, 0);
					{
						fieldValue = dateTime != null ? validParsedDate.TimeOfDay == time ? dateTime : validParsedDate.ToLocalTime() : (DateTime?)null;
					}
				}
				else
					fieldValue = contentField;

				return;
			}

			// When the key is missing, the type default is also written into Content so later
			// copies include the field.
			switch (type)
			{
				case DataType.NumericEntry:
					fieldValue = 0;
					break;
				case DataType.TextEntry:
					fieldValue = string.Empty;
					break;
				case DataType.DatePicker:
					fieldValue = DateTime.MinValue;
					break;
				case DataType.Switch:
					fieldValue = false;
					break;
				case DataType.Default:
					fieldValue = string.Empty;
					break;
				case DataType.AutoComplete:
					fieldValue = string.Empty;
					break;
				default:
					fieldValue = string.Empty;
					break;
			}

			itemViewModel.Content[fieldName] = fieldValue;
		}

		/// <summary>
		/// Builds a pattern from Length and Precision, with integer digits = Length − Precision and
		/// at least 1. Length 10 and Precision 3 give ^[0-9]{0,7}([.,][0-9]{0,3})?$, so "1234.5" is
		/// kept and "1234.5678" reverts to the old text. If the old text itself does not match, the
		/// new text is left as typed.
		/// </summary>
		private static void customContentFieldTextChanged(object sender, TextChangedEventArgs args)
		{
			if (!(sender is CustomEntry customEntryField))
				return;
			var oldValue = args.OldTextValue;
			if (customEntryField.Type == DataType.NumericEntry)
			{
				var precision = customEntryField.Precision;
				var integerLength = customEntryField.Length - precision;
				integerLength = integerLength > 0 ? integerLength : 1;
				var decimalSeparator = precision > 0 ? "[.,]" : string.Empty;
				var precisionPattern = string.Format(@"^[0-9]{{0,{0}}}({1}[0-9]{{0,{2}}})?$", integerLength, decimalSeparator, precision);
				var isValid = System.Text.RegularExpressions.Regex.IsMatch(oldValue,
					precisionPattern,
					System.Text.RegularExpressions.RegexOptions.IgnoreCase,
					TimeSpan.FromMilliseconds(250));

				if (!isValid)
					return;

				isValid = System.Text.RegularExpressions.Regex.IsMatch(args.NewTextValue,
					precisionPattern,
					System.Text.RegularExpressions.RegexOptions.IgnoreCase,
					TimeSpan.FromMilliseconds(250));

				customEntryField.Text = isValid
					? args.NewTextValue
					: oldValue;
			}

			// Text entries with a positive Length are cut to that length. Length 5 and typed
			// "abcdefg" give "abcde".
			if (customEntryField.Type != DataType.TextEntry ||
				customEntryField.Length == 0 ||
				customEntryField.Text.Length <= customEntryField.Length)
				return;


			customEntryField.Text = args.NewTextValue.Substring(0, customEntryField.Length);
		}

		/// <summary>
		/// Echoes the typed text and, when the entry has a selected value, stores its code in
		/// ContentItemHelp under the entry's control name.
		/// </summary>
		private void searchbarTextChanged(object sender, TextChangedEventArgs args)
		{
			if (!(sender is ContextHelpEntry searchBar))
				return;
			searchBar.Text = args.NewTextValue;
			if (searchBar.SelectedItem is AutoCompleteValue autoCompleteValue)
			{
				ViewModel.ContentItemHelp[searchBar.ControlName] = autoCompleteValue.Code;
			}
		}

		protected override void OnDisappearing()
		{
			// Restores pan mode and removes the scan subscription so a hidden page gets no scanned
			// codes.
			ApplicationBase.Current.On<Android>().UseWindowSoftInputModeAdjust(
				WindowSoftInputModeAdjust.Pan);
			MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);
			base.OnDisappearing();
		}
	}
}

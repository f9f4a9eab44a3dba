/*
 * Builds an edit form for a process document from its content-field definitions, reads the entered
 * values back, checks them with the server and saves the document online, or stores it locally
 * when offline. setFields lays the controls out in ProcessGrid. It records each field's child
 * index in _fieldCodeIndexPairs and files scannable text and autocomplete fields into per-prefix
 * queues, which the barcode subscription rotates through. actualizeFields turns the controls back
 * into a Process, either for a field check from CheckFieldValid or, with saveContent true, for the
 * toolbar save, which also writes the result into the view model. The _fieldCode string acts as a
 * one-field validation lock shared by CheckFieldValid, the checkbox handler and the save button.
 * The barcode subscription is added when the page is built and again in OnAppearing, and removed
 * in OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Controls.Bindings;
using Common.CoreStandard.Converters.MultiValue;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using Newtonsoft.Json;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using WmsStandard.Controls;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using Grid = Xamarin.Forms.Grid;
using ImageButton = Common.CoreStandard.Controls.ImageButton;
using Label = Xamarin.Forms.Label;
using MultiBinding = Common.CoreStandard.Controls.Bindings.MultiBinding;
using Messages = WmsStandard.Tools.Messages;
using WmsResources = WmsStandard.Resources.WmsResources;

namespace WmsStandard.View
{
    public partial class ProcessEditPage : ProcessEditPageXaml
    {
        /// <summary>
        /// Set at each save press: true when the constrained network is reachable or automatic
        /// offline mode is off. actualizeFields enforces required dates, autocompletes and text
        /// fields only while it is true, and the save handler uses it to choose between a server
        /// save and local storage.
        /// </summary>
        private bool _connectionStatus;
        /// <summary>
        /// Pairs of help entry and text that OnLoaded applies. The list is then replaced by an
        /// empty one, so each pair is applied at most once.
        /// </summary>
        private List<(ContextHelpEntry contextHelpEntry, string contextHelpText)> _contextHelpEntriesToInitialize = new List<(ContextHelpEntry contextHelpEntry, string contextHelpText)>();
        /// <summary>
        /// Maps an upper-cased field name to the index of that field's control in
        /// ProcessGrid.Children, taken right after the control is added. Dictionary.Add throws on a
        /// duplicate key, so each field name may appear only once among the visible fields.
        /// </summary>
        private readonly Dictionary<string, int> _fieldCodeIndexPairs = new Dictionary<string, int>();
        /// <summary>
        /// Maps a barcode prefix, or _emptyPrefix, to the scannable fields that use it, in layout
        /// order. The field at the front of a queue is the one the next scan with that prefix
        /// fills.
        /// </summary>
        private readonly Dictionary<string, Queue<ContentField>> _queuesByPrefixes = new Dictionary<string, Queue<ContentField>>();
        private readonly string _emptyPrefix = "Empty";
        /// <summary>
        /// Name of the field whose server check is running or has failed; null means no field holds
        /// the lock. A failed check leaves it set. Until that field passes, checks of other fields
        /// return false and the save button does nothing.
        /// </summary>
        private string _fieldCode;
        /// <summary>
        /// Kept so that OnAppearing can subscribe the same delegate again after OnDisappearing has
        /// removed it.
        /// </summary>
        private Action<string> _scannedCodeHandler;
        /// <summary>
        /// Local document store, used only by the offline branch of the save handler.
        /// </summary>
        private readonly DocumentRealmRepository _documentsRealmRepository = DocumentRealmRepository.Instance;

        /// <summary>
        /// afterSave runs after a successful online save. processes is the set updated together in
        /// MultiEdit mode. methodCode goes to the save-confirmation check and to the multi save.
        /// </summary>
        public ProcessEditPage(
            ProcessViewModel processViewModel,
            Action afterSave = null,
            List<Process> processes = null,
            string methodCode = "") : base(processViewModel)
        {
            InitializeComponent();

            // setFields is async void, so the constructor carries on once setFields reaches its
            // first await. The toolbar button and the scan subscription may therefore be in place
            // before every field control exists.
            setFields(processViewModel);

            var toolbarItem = new ToolbarItem
            {
                Text = ViewModel.EditButtonText,
                IconImageSource = ViewModel.EditIconName
            };

            toolbarItem.Clicked += async delegate
            {
                // Runs the check of whichever text input still has focus, so a value typed there
                // is validated before the save reads it.
                await checkFocusedField(processViewModel);

                // A non-empty _fieldCode here means a check failed or is still running and holds
                // the lock. The save stops so that the value is not sent.
                if (!string.IsNullOrEmpty(_fieldCode))
                    return;

                _connectionStatus = ApplicationBase.IsConstrainedNetworkReachable || !Settings.AutomaticallyOfflineMode;

                if (ViewModel.IsBusy)
                    return;

                // Busy marks the view model busy for the whole save. The IsBusy test above and the
                // clear and scan buttons use this to ignore taps, and it drives the loading
                // indicator.
                using (new Busy(ViewModel))
                {
                    // With saveContent true, this stops at the first empty required field, shows
                    // an alert and returns null. Otherwise it writes the collected content back
                    // into the view model.
                    var process = actualizeFields(ProcessGrid, true);

                    // When the view model asks for confirmation, the server is asked first. Its
                    // success message, or the default save question when that message is empty, is
                    // shown as a yes/no prompt, and No ends the save. A failed request skips the
                    // prompt.
                    if (processViewModel.NeedSaveConfirmation)
                    {
                        var requestResult = await WebRequestsService.CheckProcessSaveConfirmation(process, methodCode);
                        if (requestResult.Success)
                        {
                            var message = requestResult.SuccessMessage;

                            message = string.IsNullOrEmpty(message)
                                ? WmsResources.SaveQuestion
                                : message;

                            var response = await UserDialogs.Instance.ConfirmAsync(message, null, WmsResources.Yes, WmsResources.No);

                            if (!response)
                                return;
                        }
                    }

                    if (process == null) return;
                    if (_connectionStatus)
                    {
                        var saveResult = new SaveRequestResult();

                        // In MultiEdit mode each key this form collected is copied over every
                        // selected process, so all of them get the same values for those fields,
                        // and they are saved in a single call.
                        if (processes != null && processes.Count > 0 && processViewModel.EditMode == Settings.EditMode.MultiEdit)
                        {
                            foreach (var p in processes)
                            {
                                foreach (var content in process.Content)
                                {
                                    p.Content[content.Key] = content.Value;
                                }
                            }

                            saveResult = await WebRequestsService.MultiSaveProcesses(processes, methodCode);
                        }
                        else if (processViewModel.EditMode != Settings.EditMode.MultiEdit)
                        {
                            process.AdditionalKeys = ViewModel.AdditionalKeys;

                            saveResult = await WebRequestsService.SaveDocument(process);
                        }

                        // HasError ends the save here, before afterSave, the notifications and
                        // navigation, so the page keeps its values.
                        if (RequestHandler.HandleRequestResult(new RequestHandlingParameters
                        {
                            RequestResult = saveResult,
                            IsAwaitingClosureOnErrorMessage = true
                        }).HasError) return;

                        afterSave?.Invoke();

                        // The message name ends with the process type, so only listeners for this
                        // type react. Add mode sends ProcessAdded and the other modes send
                        // ProcessSaved.
                        MessagingCenter.Send(ViewModel,
                            ViewModel.EditMode == Settings.EditMode.Add
                                ? wrapMessageForProcessType(Messages.ProcessAdded)
                                : wrapMessageForProcessType(Messages.ProcessSaved));

                        var printLabels = saveResult.PrintLabels;

                        // On UWP with print type LP and labels returned, the labels go to the
                        // previous page in a message instead of this page being popped.
                        if (Device.RuntimePlatform == "UWP"
                            && Text.CompareEx(Settings.PrintType, "LP")
                            && printLabels != null
                            && printLabels.Count > 0)
                        {
                            MessagingCenter.Send(printLabels,
                                wrapMessageForProcessType(Messages.ProcessPreviousPage));
                        }
                        else
                        {
                            Navigation.SmartPop();
                        }
                    }
                    else
                    {
                        // Offline, the document gets an HTML description of bold captions and
                        // values separated by <br>. It is then stored locally and the same added
                        // or saved message is sent as online.
                        var sb = new StringBuilder();

                        sb.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.DateOfAddition, process.TimeStamp);

                        if (ViewModel.CanScanQr)
                        {
                            sb.AppendFormat("<b>{0}</b> {1}<br>", WmsResources.QrCode, ViewModel.QrCode);
                        }

                        foreach (var field in ViewModel.ContentFields.Values)
                        {
                            if (field.VisibleInDescription)
                            {
                                // Content keys are the upper-cased alias, or the code when there
                                // is no alias, which is the same key setFields uses. A missing key
                                // prints an empty value.
                                var fieldName = !string.IsNullOrEmpty(field.FieldsAlias) ? 
                                    field.FieldsAlias.ToUpper() : 
                                    field.Code.ToUpper();
                                process.Content.TryGetValue(fieldName.ToUpper(), out var value);
                                sb.AppendFormat("<b>{0}</b> {1}<br>", field.DisplayName, value);
                            }
                        }

                        var description = sb.ToString();
                        // Drops the trailing <br> (4 characters). The date line is always
                        // appended, so the string always ends with one. Example: "<b>A</b>
                        // 1<br><b>B</b> 2<br>" becomes "<b>A</b> 1<br><b>B</b> 2".
                        var convertedDescription = description.Substring(0, description.Length-4);
                        process.Description = convertedDescription;
                        _documentsRealmRepository.UpdateDocument(process);

                        MessagingCenter.Send(ViewModel,
                            ViewModel.EditMode == Settings.EditMode.Add
                                ? wrapMessageForProcessType(Messages.ProcessAdded)
                                : wrapMessageForProcessType(Messages.ProcessSaved));

                        Navigation.SmartPop();
                    }
                }
            };

            ToolbarItems.Add(toolbarItem);

            // Removes any handler registered under this page's Id before the new one is added, so
            // one message is not handled twice.
            MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);

            // Every scan routes through one queue per barcode prefix: the first configured prefix
            // that the code starts with picks the queue, and codes that match no prefix use the
            // "Empty" queue. Prefix order in Settings therefore decides which queue wins when one
            // prefix starts with another.
            // The handler is dropped while the page is hidden and added again as it appears, so a
            // closed page is not kept by the application.
            MessagingCenter.Subscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id, _scannedCodeHandler = scannedCode =>
            {
                // Settings order matters: the loop stops at the first prefix the code starts with.
                // barcodePrefix stays null when no prefix matches.
                var barcodePrefixes = Settings.BarcodePrefixes;

                BarcodePrefix barcodePrefix = null;

                foreach (var prefix in barcodePrefixes)
                {
                    if (scannedCode.StartsWith(prefix.Prefix))
                    {
                        barcodePrefix = prefix;

                        break;
                    }
                }

                ContentField contentField = null;

                var prefixKey = barcodePrefix == null ?
                    _emptyPrefix :
                    barcodePrefix.Prefix;

                // When there is no queue for the key, no field accepts codes with this prefix and
                // the scan is dropped.
                if (_queuesByPrefixes.TryGetValue(prefixKey, out var queue))
                {
                    // Takes the field at the front; it is put back at the end further down, so
                    // successive scans with one prefix fill fields in turn. Example: with queue
                    // [A, B], the first scan fills A and leaves [B, A], and the next scan fills B.
                    contentField = queue.Dequeue();
                }

                if (contentField == null) return;

                var fieldName = !string.IsNullOrEmpty(contentField.FieldsAlias) ? 
                    contentField.FieldsAlias.ToUpper() : 
                    contentField.Code.ToUpper();

                // The index points to the field's control in ProcessGrid.Children, as recorded by
                // setFields when it added the control.
                if (!_fieldCodeIndexPairs.TryGetValue(fieldName, out var scanIndex)) return;

                // Unless the prefix is part of the content, it is cut off. Example: prefix LOC and
                // scanned code LOC123 store 123.
                if (barcodePrefix != null && !barcodePrefix.ContentIncludesPrefix)
                {
                    scannedCode = scannedCode.Substring(barcodePrefix.Prefix.Length);
                }

                // Autocomplete fields sit in a nested Grid whose first child is the button. The
                // code is looked up on the server on the main thread. The best match is written to
                // the button and to both content dictionaries, or empty values are written when
                // there is no match.
                if (contentField.Type == "A")
                {
                    var grid = ProcessGrid.Children[scanIndex] as Grid;
                    var view = grid?.Children[0];
                    var autoComplete = view as AutoCompleteButton;
                    if (autoComplete != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var result = await checkBarcodeValue(fieldName, scannedCode);

                            var newValue = result?.MostSuitableValue;

                            if (newValue == null)
                            {
                                UserDialogs.Instance.Toast(string.Format(
                                    WmsResources.ThereIsNoValueByTheCode,
                                    scannedCode));

                                autoComplete.Text = string.Empty;
                                ViewModel.Content[fieldName] = string.Empty;
                                ViewModel.AutoCompleteContent[fieldName] = string.Empty;
                            }
                            else
                            {
                                autoComplete.Text = newValue.Name;
                                ViewModel.Content[fieldName] = newValue.Code;
                                ViewModel.AutoCompleteContent[fieldName] = newValue.Name;

                                // The lookup may also carry new values for other fields.
                                // actualizeContent applies these to the view model and to the
                                // matching controls.
                                var processContent = result.ContentToChange;
                                var processAutoCompleteContent = result.AutoCompleteContentToChange;

                                if ((processContent != null && processContent.Any()) ||
                                    (processAutoCompleteContent != null && processAutoCompleteContent.Any()))
                                {
                                    actualizeContent(processContent, processAutoCompleteContent);
                                }
                            }
                        });
                    }
                }
                else if (contentField.Type == "S")
                {
                    // Text fields sit in an SfTextInputLayout. The scan replaces the text and the
                    // content value, then runs the server check (not awaited) when the field asks
                    // for one.
                    var grid = ProcessGrid.Children[scanIndex] as SfTextInputLayout;

                    var input = grid?.InputView;

                    if (input is CustomEditor scannableEditor)
                    {
                        scannableEditor.Text = scannedCode;
                        ViewModel.Content[fieldName] = scannedCode;

                        if (contentField.NeedCheckValue)
                        {
                            CheckFieldValid(scannableEditor);
                        }
                    }
                }

                // Reached only when a queue was found, since contentField stays null otherwise.
                // Fields of other types are put back as well, which keeps the rotation going.
                queue.Enqueue(contentField);
            });
        }

        /// <summary>
        /// Sends the whole form to the server check for one field and applies any values the server
        /// changed. The form is read with saveContent false, so required fields are not enforced
        /// and the view model is left as is. The field name comes from ICustomField.Name,
        /// AutoCompleteButton.FieldName or CustomSfCheckBox.Name, and an object with none counts as
        /// valid. Returns true on success, and false on a failed check or while another field holds
        /// _fieldCode.
        /// </summary>
        protected override async Task<bool> CheckFieldValid(object customObject, bool showMessage = true)
        {
            if (customObject == null)
                return true;

            var fieldCode = string.Empty;

            if (customObject is ICustomField field)
            {
                fieldCode = field.Name;
            }
            else if (customObject is AutoCompleteButton button)
            {
                fieldCode = button.FieldName;
            }

            // The checkbox name is tried only after the first two kinds give no name.
            if (string.IsNullOrEmpty(fieldCode))
            {
                if (customObject is CustomSfCheckBox checkBox)
                {
                    fieldCode = checkBox.Name;
                }
            }

            if (string.IsNullOrEmpty(fieldCode))
                return true;

            // Takes the lock when it is free, or goes on when this same field already holds it,
            // for example after an earlier failed check of that field.
            if (_fieldCode == fieldCode || _fieldCode == null)
            {
                _fieldCode = fieldCode;

                var process = actualizeFields(ProcessGrid, false);
                if (process == null)
                    return true;

                var result = await WebRequestsService.CheckProcessFieldValue(process, fieldCode);

                if (result.Success)
                {
                    var newProcess = result.Process;

                    if (newProcess == null)
                    {
                        // A success without a process or content is reported to the user but still
                        // counts as valid, so the lock is released as after a full answer.
                        await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
                        _fieldCode = null;
                        return true;
                    }

                    var dictionary = newProcess.Content;

                    if (dictionary == null || !dictionary.Any())
                    {
                        await UserDialogs.Instance.AlertAsync(WmsResources.CheckValidLogic, null, WmsResources.Ok);
                        _fieldCode = null;
                        return true;
                    }

                    // Each returned value that differs from the sent one is pushed into the
                    // controls by name. Editors are updated through FieldText on the main thread,
                    // checkboxes from the value, and autocomplete buttons from the returned
                    // AutoCompleteContent text.
                    foreach (var content in newProcess.Content)
                    {
                        if (content.Value != process.Content[content.Key])
                        {
                            foreach (var child in ProcessGrid.Children)
                            {
                                if (child is SfTextInputLayout textInputLayout)
                                {
                                    var editor = textInputLayout.InputView;

                                    if (editor is IExtendedCustomField entryCustomField)
                                    {
                                        if (entryCustomField.Name.CompareEx(content.Key))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                entryCustomField.FieldText = content.Value.ToString();
                                            });
                                        }
                                    }
                                }

                                if (child is CustomSfCheckBox customCheckBox)
                                {
                                    if (customCheckBox.Name.CompareEx(content.Key))
                                    {
                                        // Example: "1" or "true" checks the box, while "0",
                                        // "false" or text that parses as neither leaves it
                                        // unchecked.
                                        double.TryParse(content.Value.ToString(), out var doubleValue);
                                        bool.TryParse(content.Value.ToString(), out var boolValue);
                                        customCheckBox.IsChecked = doubleValue > 0 || boolValue;
                                    }
                                }

                                if (child is Grid grid)
                                {
                                    foreach (var gridChild in grid.Children)
                                    {
                                        if (gridChild is AutoCompleteButton autoComplete)
                                        {
                                            if (autoComplete.FieldName.CompareEx(content.Key))
                                            {
                                                if (newProcess.AutoCompleteContent != null
                                                    && newProcess.AutoCompleteContent.TryGetValue(content.Key, out var autoCompleteValue))
                                                {
                                                    autoComplete.Text = Text.Convert(autoCompleteValue);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Releases the lock after a successful check so that other fields can be
                    // checked.
                    _fieldCode = null;

                    return true;
                }

                // On failure, the server message, or the generic incorrect-value text when it is
                // empty, is shown as a toast unless showMessage is false. Focus returns to an
                // input view, and _fieldCode stays set.
                if (string.IsNullOrEmpty(result.ErrorMessage))
                {
                    result.ErrorMessage = WmsResources.IncorrectValue;
                }

                if (showMessage)
                {
                    UserDialogs.Instance.Toast(result.ErrorMessage);
                }

                if (customObject is InputView focusedInput)
                {
                    focusedInput.Focus();
                }

                return false;
            }

            // Another field holds the lock, so this one counts as not valid without the server
            // being asked.
            return false;
        }

        /// <summary>
        /// Looks the barcode up through the field's process method. An empty or missing value list
        /// becomes null, which both callers treat as no match.
        /// </summary>
        private async Task<AutoCompleteRequestResult> checkBarcodeValue(string fieldName, string barcode)
        {
            var result = await ContextHelpRepository.CallProcessMethod(ViewModel.Process, fieldName, barcode);

            if (result.Values == null || result.Values.Count == 0)
                return null;
            return result;
        }

        /// <summary>
        /// Only text-input layouts are scanned, and the focused editor's Name is compared with each
        /// field's Code. The check is awaited once for each matching definition.
        /// </summary>
        private async Task checkFocusedField(ProcessViewModel processViewModel)
        {
            foreach (var child in ProcessGrid.Children)
            {
                if (child is SfTextInputLayout textInputLayout)
                {
                    var editor = textInputLayout.InputView;

                    if (editor != null)
                    {
                        var fieldCode = (editor as ICustomField)?.Name;

                        if (editor.IsFocused)
                        {
                            foreach(var field in processViewModel.ContentFields.Values)
                            {
                                if (fieldCode == field.Code && field.NeedCheckValue)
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
        /// Focusing a date picker clears the cleaned mark and makes the text black again, undoing
        /// the transparent text used for empty pickers on UWP.
        /// </summary>
        private void customDateFieldFocused(object sender, FocusEventArgs e)
        {
            if (!(sender is CustomDatePicker customDatePicker))
                return;

            customDatePicker.WasCleaned = false;

            customDatePicker.TextColor = Color.Black;
        }

        /// <summary>
        /// For numeric entries, the new text is kept only when it fits a pattern built from Length
        /// and Precision; otherwise the old text is put back. Text entries with a Length above 0
        /// are cut to that length.
        /// </summary>
        private static void customContentFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is CustomEntry customEntry))
                return;

            var oldValue = e.OldTextValue;
            if (customEntry.Type == DataType.NumericEntry)
            {
                var precision = customEntry.Precision;

                // Number of digits allowed before the separator, at least 1. Example: Length 8 and
                // Precision 2 give 6 and the pattern ^[0-9]{0,6}([.,][0-9]{0,2})?$, so 123456,78
                // passes and 1234567 is rejected.
                var integerPartLength = customEntry.Length - precision;
                integerPartLength = integerPartLength > 0 ? integerPartLength : 1;

                // With no precision the pattern has no separator, so only digits up to the integer
                // length pass.
                var separator = precision > 0 ? "[.,]" : string.Empty;
                var validationRegex =
                    $"^[0-9]{{0,{integerPartLength}}}({separator}[0-9]{{0,{precision}}})?$";

                // When the old text already breaks the pattern, nothing is checked and the new
                // text stays. The 250 ms timeout makes Regex throw RegexMatchTimeoutException
                // instead of running on.
                var valid = Regex.IsMatch(oldValue, validationRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

                if (!valid) return;

                valid = Regex.IsMatch(e.NewTextValue, validationRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
                // Setting Text raises this handler again. In that nested call, either the text
                // already fits or the previous text does not, so nothing more is changed.
                customEntry.Text = valid ? e.NewTextValue : oldValue;
            }

            if (customEntry.Type != DataType.TextEntry
                || customEntry.Length == 0
                || customEntry.Text.Length <= customEntry.Length) return;

            // Example: Length 5 and typed text "abcdef" leave "abcde".
            customEntry.Text = e.NewTextValue.Substring(0, customEntry.Length);

        }

        /// <summary>
        /// Copies the typed text into the entry. When an AutoCompleteValue is selected, its Code is
        /// stored in ContentProcessHelp under the entry's ControlName.
        /// </summary>
        private void searchbarTextChanged(object sender, TextChangedEventArgs args)
        {
            if (!(sender is ContextHelpEntry contextHelpEntry))
                return;

            contextHelpEntry.Text = args.NewTextValue;

            if (contextHelpEntry.SelectedItem is AutoCompleteValue acValue)
            {
                ViewModel.ContentProcessHelp[contextHelpEntry.ControlName] = acValue.Code;
            }
        }

        /// <summary>
        /// Returns the value stored under the upper-cased name. Date values are parsed: one at
        /// exactly midnight is kept as parsed, any other goes through ToLocalTime, and text that
        /// does not parse becomes null. When the key is missing, the type's default goes into
        /// fieldValue and into Content under fieldName as given.
        /// </summary>
        private void getContentFieldValue(ProcessViewModel processViewModel, string fieldName, DataType type, out object fieldValue)
        {
            // Creates the dictionary so that the lookup and the default write below have something
            // to work on.
            if (processViewModel.Content == null)
            {
                processViewModel.Content = new ObservableDictionary<string, object>();
            }

            if (processViewModel.Content.TryGetValue(fieldName.ToUpper(), out var value))
            {
                if (type == DataType.DatePicker)
                {
                    DateTime? dateTime = DateTime.TryParse(value?.ToString(), out var newDateTime)
                        ? (DateTime?)newDateTime
                        : null;



                    var emptyTime = new TimeSpan(0,0,0);

                    if (dateTime != null)
                    {
                        fieldValue = newDateTime.TimeOfDay == emptyTime
                            ? dateTime
                            : newDateTime.ToLocalTime();
                    }
                    else
                    {
                        fieldValue = null;
                    }
                }
                else
                {
                    fieldValue = value;
                }

                return;
            }

            fieldValue = getContentFieldDefaultValue(type);

            processViewModel.Content[fieldName] = fieldValue;
        }

        /// <summary>
        /// Applies server-supplied values. Only keys already present in the view model's
        /// dictionaries are taken, so unknown fields are ignored, and only the taken values are
        /// then pushed into the matching controls.
        /// </summary>
        private void actualizeContent(
            Dictionary<string, object> contentToChange,
            Dictionary<object, object> autoCompleteContentToChange)
        {
            var processContent = new Dictionary<string, object>();

            if (contentToChange != null)
            {
                foreach (var content in contentToChange)
                {
                    if (ViewModel.Content.ContainsKey(content.Key))
                    {
                        ViewModel.Content[content.Key] = content.Value;
                        processContent[content.Key] = content.Value;
                    }
                }
            }

            var processAutoCompleteContent = new Dictionary<object, object>();

            if (autoCompleteContentToChange != null)
            {
                foreach (var content in autoCompleteContentToChange)
                {
                    if (ViewModel.AutoCompleteContent.ContainsKey(content.Key))
                    {
                        ViewModel.AutoCompleteContent[content.Key] = content.Value;
                        processAutoCompleteContent[content.Key] = content.Value;
                    }
                }
            }

            foreach (var child in ProcessGrid.Children)
            {
                if (child is Grid grid)
                {
                    foreach (var gridChild in grid.Children)
                    {
                        if (gridChild is CustomDatePicker customDatePicker)
                        {
                            var fieldName = string.IsNullOrWhiteSpace(customDatePicker.Name)
                                ? string.Empty
                                : customDatePicker.Name;

                            if (!string.IsNullOrWhiteSpace(fieldName) &&
                                processContent.ContainsKey(fieldName))
                            {
                                // Only a boxed DateTime moves the picker; any other value leaves
                                // it unchanged. The time picker is found by a Name containing the
                                // field name, because setFields names it Time_ plus the field
                                // name.
                                var value = processContent[fieldName] as DateTime?;

                                if (value != null)
                                {
                                    customDatePicker.NullableDate = value;

                                    var timePicker =
                                        grid.Children.FirstOrDefault(c => c is CustomTimePicker && (c as CustomTimePicker).Name.Contains(fieldName))
                                            as CustomTimePicker;

                                    if (timePicker != null)
                                    {
                                        timePicker.NullableTime = value.Value.TimeOfDay;
                                    }
                                }
                            }
                        }
                        else if (gridChild is AutoCompleteButton autoCompleteButton)
                        {
                            var fieldName = autoCompleteButton.FieldName;

                            if (processAutoCompleteContent.ContainsKey(fieldName))
                            {
                                processAutoCompleteContent.TryGetValue(fieldName, out var value);

                                var itemValue = Convert.ToString(value);

                                autoCompleteButton.Text = itemValue;
                            }
                        }
                    }
                }

                if (child is SfTextInputLayout textInputLayout)
                {
                    var customView = textInputLayout.InputView;

                    if (!(customView is IExtendedCustomField entryCustomField))
                        continue;

                    var fieldName = entryCustomField.Name;

                    if (!processContent.ContainsKey(fieldName))
                        continue;

                    // A value that is not a string sets the text to null.
                    entryCustomField.FieldText = processContent[fieldName] as string;
                }

                if (child is CustomSfCheckBox checkBox)
                {
                    var fieldName = checkBox.Name;

                    if (processContent.ContainsKey(fieldName))
                    {
                        checkBox.IsChecked = (bool)processContent[fieldName];
                    }
                }
            }
        }

        /// <summary>
        /// Builds a Process from a copy of the view model's content, overlaid with what the
        /// controls show. Dates, autocompletes and text fields are enforced as required only while
        /// _connectionStatus is true, multi-selections regardless of it, and all of them only when
        /// saveContent is true. The first empty required field without a default shows an alert and
        /// returns null. Content reaches the view model only when saveContent is true.
        /// </summary>
        private Process actualizeFields(Grid grid, bool saveContent)
        {
            // Copied so that a field check, with saveContent false, does not change
            // ViewModel.Content.
            var content = new ObservableDictionary<string, object>();

            foreach (var item in ViewModel.Content)
            {
                content[item.Key] = item.Value;
            }

            var autoCompleteContent = new Dictionary<object, object>();

            if (ViewModel.AutoCompleteContent != null)
            {
                foreach (var item in ViewModel.AutoCompleteContent)
                {
                    autoCompleteContent[item.Key] = item.Value;
                }
            }

            foreach (var child in grid.Children)
            {
                ContentField contentField;

                if (child is Grid childGrid)
                {
                    foreach (var gridChild in childGrid.Children)
                    {
                        if (gridChild is CustomDatePicker datePicker)
                        {
                            var fieldName = string.IsNullOrWhiteSpace(datePicker.Name)
                                ? string.Empty
                                : datePicker.Name;

                            // A time is added only when a date is set; the time picker alone
                            // produces no value. Example: a date at midnight plus a picked 14:30
                            // gives that date at 14:30.
                            var date = datePicker.NullableDate;

                            if (date.HasValue)
                            {
                                var timePicker =
                                    childGrid.Children.FirstOrDefault(c => c is CustomTimePicker && (c as CustomTimePicker).Name.Contains(fieldName))
                                        as CustomTimePicker;

                                var time = timePicker?.NullableTime;

                                if (time.HasValue)
                                {
                                    date = date.Value.Date.Add(time.Value);
                                }
                            }

                            // The required test reads Date rather than NullableDate. A default
                            // that converts to something other than DateTime.MinValue replaces the
                            // value.
                            if (datePicker.IsRequired && datePicker.Date == DateTime.MinValue && _connectionStatus)
                            {
                                if (Convert.ToDateTime(datePicker.DefaultValue) != DateTime.MinValue)
                                {
                                    date = Convert.ToDateTime(datePicker.DefaultValue);
                                }
                                else
                                {
                                    if (!saveContent)
                                        continue;

                                    UserDialogs.Instance.Alert(string.Format(WmsResources.RequiredField, fieldName));
                                    return null;
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(fieldName))
                            {
                                // The remembered value is the picker's Date, without the time from
                                // the time picker.
                                tryRememberField(fieldName, datePicker.Date);

                                ViewModel.ContentFields.TryGetValue(fieldName, out contentField);

                                // A disabled field keeps the value copied from the view model,
                                // unless it allows scanning without entry.
                                if (contentField != null && (contentField.Enabled || contentField.AllowScanWithoutEntry))
                                {
                                    content[fieldName] = date;
                                }
                            }
                        }
                        else if (gridChild is AutoCompleteButton autoCompleteButton && string.IsNullOrEmpty(autoCompleteButton.Text))
                        {
                            var fieldName = autoCompleteButton.FieldName;
                            var emptyValue = string.Empty;

                            if (autoCompleteButton.IsRequired && _connectionStatus)
                            {
                                var defaultValue = Convert.ToString(autoCompleteButton.DefaultValue);

                                if (!string.IsNullOrEmpty(defaultValue))
                                {
                                    // A required but empty autocomplete with a default still
                                    // passes, and is sent with the default.
                                    content[fieldName] = defaultValue;
                                    continue;
                                }

                                if (!saveContent)
                                    continue;

                                UserDialogs.Instance.Alert(string.Format(WmsResources.RequiredField, autoCompleteButton.FieldCaption));
                                return null;
                            }

                            // An empty autocomplete that is not required, or that is checked while
                            // offline, sends empty strings in both dictionaries. This is how the
                            // clear button's effect reaches the saved content.
                            content[fieldName] = emptyValue;
                            autoCompleteContent[fieldName] = emptyValue;
                        }
                    }
                }

                if (child is SfTextInputLayout textInputLayout)
                {
                    if (!(textInputLayout.InputView is IExtendedCustomField customField))
                        continue;

                    var fieldText = customField.FieldText;
                    var placeholder = customField.FieldPlaceholder;
                    var fieldCaption = string.IsNullOrWhiteSpace(placeholder) ? string.Empty : placeholder;
                    var fieldName = customField.Name;

                    // An empty required text field takes its default when there is one, and that
                    // default is both remembered and sent.
                    if (customField.IsRequired && string.IsNullOrWhiteSpace(fieldText) && _connectionStatus)
                    {
                        var defaultValue = Convert.ToString(customField.DefaultValue);

                        if (!string.IsNullOrEmpty(defaultValue))
                        {
                            fieldText = defaultValue;
                        }
                        else
                        {
                            if (!saveContent)
                                continue;

                            UserDialogs.Instance.Alert(string.Format(WmsResources.RequiredField, fieldCaption));
                            return null;
                        }
                    }

                    tryRememberField(fieldName, fieldText);

                    ViewModel.ContentFields.TryGetValue(customField.Name, out contentField);

                    if (contentField != null && (contentField.Enabled || contentField.AllowScanWithoutEntry))
                    {
                        content[fieldName] = fieldText;
                    }
                }

                // Multi-selection stores the list of selected item Ids under the combo box Name,
                // whether or not the field is enabled. A selection that is not an
                // ObservableCollection leaves the copied value.
                if (child is ExtendedComboBox comboBox)
                {
                    if (!(comboBox.SelectedItem is ObservableCollection<object> selectedItems))
                        continue;

                    var selectedIds = new List<string>();

                    foreach (var selectedItem in selectedItems)
                    {
                        if (selectedItem is MultiSelectionItem multiSelectionItem)
                        {
                            selectedIds.Add(multiSelectionItem.Id);
                        }
                    }

                    if (saveContent && comboBox.IsRequired && !selectedIds.Any())
                    {
                        UserDialogs.Instance.Alert(string.Format(WmsResources.RequiredField, comboBox.IndicatorText));
                        return null;
                    }

                    content[comboBox.Name] = selectedIds;
                }

                if (child is CustomSfCheckBox checkBox)
                {
                    var fieldName = checkBox.Name;
                    var isChecked = checkBox.IsChecked;

                    tryRememberField(fieldName, isChecked);

                    ViewModel.ContentFields.TryGetValue(fieldName, out contentField);

                    // Checkboxes are taken only from enabled fields; AllowScanWithoutEntry does
                    // not count for them.
                    if (contentField != null && contentField.Enabled)
                    {
                        content[fieldName] = isChecked;
                    }
                }
            }

            // Replaces the view model's dictionaries; the returned Process holds these same
            // dictionary instances.
            if (saveContent)
            {
                ViewModel.Content = content;
                ViewModel.AutoCompleteContent = autoCompleteContent;
            }

            return new Process
            {
                Id = ViewModel.Id,
                Items = ViewModel.Items,
                QrCode = ViewModel.QrCode,
                TimeStamp = ViewModel.Time,
                Type = ViewModel.Type,
                Description = ViewModel.Description,
                DescriptionInGrid = ViewModel.DescriptionInGrid,
                Content = content,
                StripHexColor = ViewModel.StripHexColor,
                Title = ViewModel.Title,
                AutoCompleteContent = autoCompleteContent
            };
        }

        /// <summary>
        /// Adds a caption and a control for each field visible on edit, in ContentFields order.
        /// Each field takes two grid rows (caption row, then data row), except a switch, which
        /// takes one. numberScan starts at -1 and goes up with every child added, so it is the
        /// index of the last added child. _fieldCodeIndexPairs keeps each field's control index for
        /// the scan handler.
        /// </summary>
        private async void setFields(ProcessViewModel processViewModel)
        {
            var contentFields = processViewModel.ContentFields;

            // With no field definitions, nothing is added, not even the row definitions or the
            // loading-indicator binding.
            if (!contentFields.Any())
                return;

            var processContent = processViewModel.Content;

            // When any default begins with =, the definitions are fetched again from the server
            // for this type and keyed by upper-cased alias or code.
            if (contentFields.Values.FirstOrDefault(f => !string.IsNullOrEmpty(Convert.ToString(f.DefaultValue)) && Convert.ToString(f.DefaultValue).StartsWith("=")) != null)
            {
                var result = await WebRequestsService.GetActualContentFields(ViewModel.Type, "");

                contentFields = result.ContentFields.ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f);
            }

            var activityIndicatorBinding = new MultiBinding() { Converter = new MultiBoolOrConverter() };

            var fieldIteration = 0;
            var numberScan = -1;
            foreach (var contentField in contentFields.Values)
            {
                var fieldName = !string.IsNullOrEmpty(contentField.FieldsAlias) ?
                    contentField.FieldsAlias.ToUpper() :
                    contentField.Code.ToUpper();

                DataType type;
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

                // Hidden fields add no control, take no rows and are not queued for scanning.
                if (!contentField.VisibleOnEdit)
                    continue;

                // Only enabled text and autocomplete fields that can scan are queued, under their
                // prefix or _emptyPrefix, in layout order.
                if (contentField.Enabled && contentField.CanScanQr)
                {
                    if (type == DataType.TextEntry || type == DataType.AutoComplete)
                    {
                        var barcodePrefix = contentField.BarcodePrefix;

                        if(string.IsNullOrEmpty(barcodePrefix))
                            barcodePrefix = _emptyPrefix;

                        if (_queuesByPrefixes.TryGetValue(barcodePrefix, out var queue))
                        {
                            queue.Enqueue(contentField);
                        }
                        else
                        {
                            queue = new Queue<ContentField>();
                            queue.Enqueue(contentField);
                            _queuesByPrefixes[barcodePrefix] = queue; 
                        }
                    }
                }

                // A missing value gets the type's default, which is also written into Content
                // here.
                getContentFieldValue(processViewModel, fieldName, type, out var fieldValue);

                // labelRow holds the caption and dataRow (labelRow + 1) holds the control.
                // Numeric, text and expression fields get no caption label; their
                // SfTextInputLayout shows the display name as a hint instead.
                var labelRow = fieldIteration;
                if (type == DataType.Default || type == DataType.AutoComplete || type == DataType.DatePicker || type == DataType.MultiSelection)
                {
                    if (type != DataType.NumericEntry && type != DataType.TextEntry && type != DataType.Expression)
                    {
                        var label = new Label
                        {
                            Text = contentField.DisplayName,
                            TextColor = contentField.Required ? Color.FromHex("#820A47") : Color.Black,
                            BackgroundColor = type == DataType.Switch && contentField.Required && contentField.Enabled ? Color.FromHex("#ffeaea") : Color.Transparent
                        };

                        ProcessGrid.Children.Add(label, 0, labelRow);
                        numberScan++;
                    }
                }

                var documentDefaultValue = contentField.DefaultValue;

                if (App.MemorizedProcessFields == null)
                {
                    App.MemorizedProcessFields = new Dictionary<string, object>();
                }

                // In Add mode, the value shown comes from the field's default, else from a value
                // remembered from an earlier document, else from the stored value or the type
                // default.
                if (processViewModel.EditMode == Settings.EditMode.Add)
                {
                    if (documentDefaultValue != null)
                    {
                        fieldValue = documentDefaultValue;
                    }
                    else if (!App.MemorizedProcessFields.TryGetValue(fieldName, out fieldValue) || fieldValue == null)
                    {
                        getContentFieldValue(processViewModel, fieldName, type, out fieldValue);
                    }
                }

                // View mode disables every control; in other modes the field's Enabled flag
                // decides.
                var isEnabled = processViewModel.EditMode != Settings.EditMode.View && contentField.Enabled;

                var dataRow = fieldIteration + 1;

                if (type == DataType.NumericEntry || type == DataType.TextEntry || type == DataType.AutoComplete || type == DataType.Default || type == DataType.Expression)
                {
                    if (type == DataType.AutoComplete)
                    {
                        var autoCompleteGrid = new Grid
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

                        ViewModel.AutoCompleteContent.TryGetValue(fieldName, out var value);
                        var currentAutoCompleteValueStr = Convert.ToString(value);

                        // A field set to take a single value, with nothing chosen yet, asks the
                        // server with an empty input. The best match is filled in, or the only
                        // value when exactly one comes back.
                        if (contentField.SetSingleValue && string.IsNullOrEmpty(currentAutoCompleteValueStr))
                        {
                            var result = await ContextHelpRepository.CallProcessMethod(processViewModel.Process, contentField.Code, string.Empty);

                            var resultValues = result.Values;

                            if (resultValues != null)
                            {
                                var mostSuitableValue = result.MostSuitableValue;

                                if (mostSuitableValue == null && resultValues.Count == 1)
                                {
                                    mostSuitableValue = resultValues.FirstOrDefault();
                                }

                                if (mostSuitableValue != null)
                                {
                                    ViewModel.Content[fieldName] = mostSuitableValue.Code;
                                    ViewModel.AutoCompleteContent[fieldName] = mostSuitableValue.Name;
                                    currentAutoCompleteValueStr = mostSuitableValue.Name;
                                }
                            }
                        }

                        var autoCompleteButton = new AutoCompleteButton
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
                            TextColor = isEnabled ? (isRequired ? Color.FromHex("#820A47") : Color.Black) : Color.DarkGray,
                            BorderColor = isEnabled ? (isRequired ? Color.FromHex("#820A47") : Color.Black) : Color.DarkGray,
                            BorderWidth = 1,
                            ImageAlignment = Syncfusion.XForms.Buttons.Alignment.Right,
                            IsEnabled = isEnabled,
                            IsRequired = isRequired,
                            Text = string.IsNullOrEmpty(currentAutoCompleteValueStr) ? string.Empty : currentAutoCompleteValueStr,
                        };

                        if (_isTablet)
                        {
                            autoCompleteButton.HeightRequest = 75;
                        }

                        // Opens the selection page with callbacks. They write the choice into the
                        // button and both content dictionaries, run the server check when the
                        // field needs one, and handle a scan the same way as the barcode
                        // subscription. FieldValue is the value captured when the form was built.
                        autoCompleteButton.Clicked += delegate
                        {
                            using (new Refreshing(ViewModel))
                            {
                                Navigation.SmartPush(new NewAutoCompletePage(new Wms.ViewModel.NewAutoCompleteViewModel
                                {
                                    Process = processViewModel.Process,
                                    FieldName = fieldName,
                                    FieldValue = Convert.ToString(fieldValue),
                                    PageTitle = contentField.DisplayName,
                                    IsScanCode = contentField.CanScanQr,
                                    AfterTapped = autoCompleteObject =>
                                    {

                                        if (!(autoCompleteObject is AutoCompleteValue autoCompleteValue))
                                            return null;

                                        autoCompleteButton.Text = autoCompleteValue.Name;
                                        ViewModel.Content[fieldName] = autoCompleteValue.Code;
                                        ViewModel.AutoCompleteContent[fieldName] = autoCompleteValue.Name;

                                        return null;
                                    },
                                    CheckValid = async autoCompleteObject =>
                                    {
                                        // Fields that need no check accept any choice.
                                        var result = !contentField.NeedCheckValue || await CheckAutocompleteFieldValidAsync(autoCompleteObject, autoCompleteButton, ViewModel, fieldName);

                                        return result;
                                    },
                                    ScanCodeClicked = barcode =>
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            var result = await checkBarcodeValue(fieldName, barcode);

                                            var newValue = result?.MostSuitableValue;

                                            if (newValue == null)
                                            {
                                                UserDialogs.Instance.Toast(string.Format(
                                                    WmsResources.ThereIsNoValueByTheCode,
                                                    barcode));

                                                autoCompleteButton.Text = string.Empty;
                                                ViewModel.Content[fieldName] = string.Empty;
                                                ViewModel.AutoCompleteContent[fieldName] = string.Empty;
                                            }
                                            else
                                            {
                                                autoCompleteButton.Text = newValue.Name;
                                                ViewModel.Content[fieldName] = newValue.Code;
                                                ViewModel.AutoCompleteContent[fieldName] = newValue.Name;

                                                var contentToChange = result.ContentToChange;
                                                var autoCompleteContentToChange = result.AutoCompleteContentToChange;

                                                if ((contentToChange != null && contentToChange.Any()) ||
                                                    (autoCompleteContentToChange != null && autoCompleteContentToChange.Any()))
                                                {
                                                    actualizeContent(contentToChange, autoCompleteContentToChange);
                                                }
                                            }
                                        });

                                        return true;
                                    }
                                }));
                            }
                        };

                        autoCompleteGrid.Children.Add(autoCompleteButton, 0, 0);

                        if (isEnabled)
                        {
                            var clearButton = new ExtendedButton
                            {
                                ImageSource = "ic_action_discard.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 48,
                                WidthRequest = 48,
                                IsVisible = isEnabled,
                                IsEnabled = isEnabled,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                            };

                            // Clears the text and, for fields that need a check, runs a silent
                            // check; a failed check puts the old text back. The empty value
                            // reaches Content later, when actualizeFields writes empty strings for
                            // empty autocompletes.
                            clearButton.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled) return;

                                using (new Busy(ViewModel))
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        var child = autoCompleteGrid.Children[0];
                                        var wideBlueButton = child as AutoCompleteButton;

                                        if (wideBlueButton != null)
                                        {
                                            var oldValue = wideBlueButton.Text;

                                            wideBlueButton.Text = string.Empty;

                                            if (contentField.NeedCheckValue)
                                            {
                                                var result = await CheckFieldValid(wideBlueButton, false);
                                                if (!result)
                                                {
                                                    wideBlueButton.Text = oldValue;
                                                }
                                            }
                                        }
                                    });
                                }
                            };

                            autoCompleteGrid.Children.Add(clearButton, 1, 0);
                        }

                        ProcessGrid.Children.Add(autoCompleteGrid, 0, dataRow);

                        // Index of the nested grid just added; the scan handler reads its child 0
                        // as the button.
                        var rowIndex = ProcessGrid.Children.Count - 1;

                        _fieldCodeIndexPairs.Add(fieldName, rowIndex);

                        numberScan++;
                    }
                    else
                    {
                        // Numeric fields get a single-line CustomEntry. Text, expression and
                        // default fields get a CustomEditor that grows with its text.
                        Xamarin.Forms.InputView customEntry = null;
                        Xamarin.Forms.InputView customEditor = null;
                        if (type == DataType.NumericEntry)
                        {
                            customEntry = new CustomEntry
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
                        }
                        else
                        {
                            customEditor = new CustomEditor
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
                                AutoSize = EditorAutoSizeOption.TextChanges,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                IsEnabled = isEnabled
                            };
                        }

                        if (customEntry != null)
                        {
                            // The length and precision filter is attached only to entries, and
                            // only numeric fields get an entry here.
                            if (contentField.Length > 0 || type == DataType.NumericEntry)
                            {
                                ((CustomEntry)customEntry).Precision = contentField.Precision;
                                customEntry.TextChanged += customContentFieldTextChanged;
                            }
                        }

                        if (contentField.NeedCheckValue)
                        {
                            if (customEntry != null)
                            {
                                // The check is not awaited; its outcome shows through the toast,
                                // the focus and the _fieldCode lock.
                                customEntry.Unfocused += (sender, args) => { CheckFieldValid(customEntry); };
                            }
                            else if (customEditor != null)
                            {
                                customEditor.Unfocused += (sender, args) => { CheckFieldValid(customEditor); };
                            }
                        }

                        if (contentField.Enabled && type == DataType.TextEntry)
                        {
                            // On focus, the field's queue is rotated until this field is at the
                            // front, so the next hardware scan with its prefix fills the focused
                            // field. Example: with [A, B, C] and focus on C, A and then B move to
                            // the back, leaving [C, A, B]. A field that is not in the queue leaves
                            // the queue as it is.
                            customEditor.Focused += (sender, args) =>
                            {
                                var barcodePrefix = string.IsNullOrEmpty(contentField.BarcodePrefix) ? _emptyPrefix : contentField.BarcodePrefix;

                                if (_queuesByPrefixes.TryGetValue(barcodePrefix, out var contentFieldQueue) && contentFieldQueue != null && contentFieldQueue.Any())
                                {
                                    var comparer = new ContentFieldComparer();

                                    if (!contentFieldQueue.Contains(contentField, comparer))
                                        return;

                                    // The Contains test above, with the same comparer, means this
                                    // loop reaches the field.
                                    while (!comparer.Equals(contentFieldQueue.Peek(), contentField))
                                    {
                                        var tmp = contentFieldQueue.Dequeue();
                                        contentFieldQueue.Enqueue(tmp);
                                    }
                                }
                            };
                        }

                        ImageButton scanQrButton = null;
                        if (contentField.CanScanQr)
                        {

                            scanQrButton = new ImageButton
                            {
                                Image = (FileImageSource)"barcode.png",
                                BackgroundColor = Color.Transparent,
                                HeightRequest = 48,
                                WidthRequest = 48,
                                IsVisible = isEnabled || contentField.AllowScanWithoutEntry,
                                IsEnabled = isEnabled || contentField.AllowScanWithoutEntry,
                                ImageAspect = Aspect.AspectFit,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            };

                            // numberScan is the index of the last child added, so scanIndex is the
                            // index the SfTextInputLayout built below receives in
                            // ProcessGrid.Children.
                            var scanIndex = numberScan + 1;

                            scanQrButton.Clicked += (sender, args) =>
                            {
                                if (ViewModel.IsBusy || !isEnabled && !contentField.AllowScanWithoutEntry) return;

                                using (new Busy(ViewModel))
                                {
                                    // Asks the app to run a camera scan. The callback fills this
                                    // field on the main thread and runs its check, and an empty
                                    // result is ignored.
                                    MessagingCenter.Send(ApplicationBase.Current, "ScanBarcode",
                                        new Action<string>(scanResult =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                if (string.IsNullOrEmpty(scanResult))
                                                    return;

                                                var grid =
                                                        ProcessGrid.Children[scanIndex] as SfTextInputLayout;

                                                var input = grid?.InputView;

                                                if (input != null)
                                                {
                                                    if (!(input is IExtendedCustomField scannableEditor))
                                                    {
                                                        UserDialogs.Instance.Toast(WmsResources.CannotScanQrForField);
                                                        return;
                                                    }

                                                    scannableEditor.FieldText = scanResult;

                                                    if (contentField.NeedCheckValue)
                                                    {
                                                        CheckFieldValid(scannableEditor);
                                                    }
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

                        // The layout stays enabled for scan-only fields so that the trailing scan
                        // button works. The editor inside is disabled below, so such a field can
                        // only be filled by scanning.
                        var customEntryInputLayout = new SfTextInputLayout
                        {
                            ReserveSpaceForAssistiveLabels = false,
                            Hint = contentField.DisplayName,
                            IsEnabled = isEnabled || contentField.AllowScanWithoutEntry,
                            ContainerType = ContainerType.Outlined,
                            VerticalOptions = LayoutOptions.End,
                            UnfocusedColor = Color.Black,
                            Padding = isEnabled && contentField.Required
                                ? new Thickness(0, 0, 0, 1)
                                : 1
                        };

                        if (_isTablet)
                        {
                            customEntryInputLayout.InputViewPadding = new Thickness(0, 20, 0, 4);
                        }

                        if (customEntry != null)
                        {
                            customEntryInputLayout.InputView = customEntry;
                        }
                        else if (customEditor != null)
                        {
                            if (contentField.AllowScanWithoutEntry)
                            {
                                customEditor.IsEnabled = false;
                            }

                            customEntryInputLayout.InputView = customEditor;
                        }

                        if (contentField.CanScanQr)
                        {
                            customEntryInputLayout.TrailingView = scanQrButton;
                        }

                        FieldTuner.SetBorderForRequiredField(contentField, customEntryInputLayout);

                        ProcessGrid.Children.Add(customEntryInputLayout, 0, dataRow);

                        var rowIndex = ProcessGrid.Children.Count - 1;

                        _fieldCodeIndexPairs.Add(fieldName, rowIndex);

                        numberScan++;
                    }
                }

                if (type == DataType.MultiSelection)
                {
                    // A stored value is read as a JSON array of item Ids, and the items it lists
                    // are preselected. Example: ["2","5"] selects the items with Ids 2 and 5.
                    var multiSelContent = new MultiSelectionContent(contentField.MultiSelectionContent);
                    var multiSelectionCollection = multiSelContent.MultiItemCollection;
                    processContent.TryGetValue(fieldName, out var value);

                    var activeItems = new ObservableCollection<MultiSelectionItem>();
                    if (value != null)
                    {
                        var selectedItems = JsonConvert.DeserializeObject<List<string>>(Convert.ToString(value));

                        if (selectedItems != null && selectedItems.Any())
                        {
                            foreach (var item in multiSelectionCollection)
                            {
                                if (selectedItems.Contains(item.Id))
                                {
                                    activeItems.Add(item);
                                }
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
                        MultiSelectMode = MultiSelectMode.Token,
                        IsSelectedItemsVisibleInDropDown = false,
                        BindingContext = multiSelContent,
                        DataSource = multiSelectionCollection,
                        DisplayMemberPath = "Name"
                    };

                    if (activeItems.Any())
                    {
                        comboBox.SelectedItem = activeItems;
                    }

                    ProcessGrid.Children.Add(comboBox, 0, dataRow);

                    var rowIndex = ProcessGrid.Children.Count - 1;

                    _fieldCodeIndexPairs.Add(fieldName, rowIndex);

                    numberScan++;
                }

                if (type == DataType.DatePicker)
                {
                    // The page width less 48 and 30 is shared out: 60% goes to the date picker and
                    // 30% to the time picker.
                    var width = ((Page)Application.Current.MainPage).Width - 48 - 30;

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
                    // DateTime.MinValue, the type default for dates, counts as no date, so the
                    // picker starts empty and marked as cleaned.
                    var dateTime = DateTime.TryParse(fieldValue?.ToString(), out var newDateTime)
                        && newDateTime != DateTime.MinValue ? (DateTime?)newDateTime : null;

                    var customDatePicker = new CustomDatePicker
                    {
                        Name = fieldName,
                        NullableDate = dateTime,
                        IsRequired = contentField.Required,
                        DefaultValue = contentField.DefaultValue,
                        Type = type,
                        IsVisible = contentField.VisibleOnEdit,
                        IsEnabled = contentField.Enabled && isEnabled,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        WidthRequest = width * 0.6,
                        WasCleaned = dateTime == null,
                        TextColor = Device.RuntimePlatform == "UWP" && dateTime == null ? Color.Transparent :
                        isEnabled ? (contentField.Required ? Color.FromHex("#820A47") : Color.Black) : Color.DarkGray,
                    };

                    if (_isTablet)
                    {
                        customDatePicker.FontSize = 20;
                        customDatePicker.HeightRequest = 60;
                    }

                    customDatePicker.Focused += customDateFieldFocused;

                    dateTimeGrid.Children.Add(customDatePicker, 0, 0);

                    // Fields not formatted as date-only get a time picker named Time_ plus the
                    // field name, which is the name actualizeFields and actualizeContent search
                    // for.
                    if (contentField.DateTimeFormat != FieldDateFormat.Date)
                    {
                        var timePicker = new CustomTimePicker
                        {
                            Name = "Time_" + fieldName,
                            NullableTime = dateTime?.TimeOfDay,
                            IsRequired = contentField.Required,
                            DefaultValue = contentField.DefaultValue,
                            Type = type,
                            IsVisible = contentField.VisibleOnEdit,
                            IsEnabled = contentField.Enabled && isEnabled,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            WidthRequest = width * 0.3,
                            TextColor = Device.RuntimePlatform == "UWP" && dateTime == null ? Color.Transparent :
                            isEnabled ? (contentField.Required ? Color.FromHex("#820A47") : Color.Black) : Color.DarkGray,
                        };

                        if (_isTablet)
                        {
                            timePicker.FontSize = 20;
                            timePicker.HeightRequest = 60;
                        }

                        // Choosing a time while the date is empty fills in today's date, because
                        // actualizeFields ignores the time when there is no date.
                        timePicker.PropertyChanged += (sender, args) =>
                        {
                            if (args.PropertyName != "Time")
                                return;

                            var control = (CustomTimePicker)sender;

                            if (control == null) return;

                            customDatePicker.WasCleaned = false;
                            customDatePicker.TextColor = Color.Black;

                            if (customDatePicker.NullableDate == null)
                            {
                                customDatePicker.NullableDate = DateTime.Now.Date;
                            }
                        };

                        dateTimeGrid.Children.Add(timePicker, 1, 0);
                    }

                    if (isEnabled)
                    {
                        var clearButton = new ExtendedButton
                        {
                            ImageSource = "ic_action_discard.png",
                            BackgroundColor = Color.Transparent,
                            HeightRequest = 48,
                            WidthRequest = 48,
                            IsVisible = isEnabled,
                            IsEnabled = isEnabled,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                        };

                        clearButton.Clicked += (sender, args) =>
                        {
                            if (ViewModel.IsBusy || !isEnabled) return;

                            using (new Busy(ViewModel))
                            {
                                if (contentField.DateTimeFormat != FieldDateFormat.Date)
                                {
                                    // Children[0] is the date picker and Children[1] the time
                                    // picker, by the order they were added. The time is set to
                                    // midnight and the date to null.
                                    var timePicker = dateTimeGrid.Children[1] as CustomTimePicker;

                                    if (timePicker != null)
                                    {
                                        timePicker.NullableTime = DateTime.MinValue.TimeOfDay;
                                    }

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

                        dateTimeGrid.Children.Add(clearButton, 1, 0);
                    }

                    ProcessGrid.Children.Add(dateTimeGrid, 0, dataRow);

                    var rowIndex = ProcessGrid.Children.Count - 1;

                    _fieldCodeIndexPairs.Add(fieldName, rowIndex);

                    numberScan++;
                }

                if (type == DataType.Switch)
                {
                    // A stored value checks the box when it parses as a number above 0 or as true;
                    // anything else, including null, leaves it unchecked.
                    var value = 0.0;
                    var boolValue = false;

                    if (fieldValue != null)
                    {
                        Double.TryParse(fieldValue.ToString(), out value);

                        Boolean.TryParse(fieldValue.ToString(), out boolValue);
                    }
                    var customSFCheckBox = new CustomSfCheckBox
                    {
                        Name = fieldName,
                        IsChecked = value > 0 | boolValue,
                        IsVisible = contentField.VisibleOnEdit,
                        IsEnabled = contentField.Enabled,
                        DefaultValue = contentField.DefaultValue,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0, 5, 10, 5),
                        Text = contentField.DisplayName,
                        TextColor = contentField.Required ? Color.FromHex("#820A47") : Color.Black,
                        BackgroundColor = contentField.Required && contentField.Enabled ? Color.FromHex("#FFEAEA") : Color.Transparent
                    };

                    if (contentField.NeedCheckValue)
                    {
                        // Checks run only when no other field holds the validation lock. Changes
                        // made by the server to other fields while a check is running therefore do
                        // not start new checks.
                        customSFCheckBox.StateChanged += async (sender, ags) =>
                        {
                            if (string.IsNullOrEmpty(_fieldCode) || _fieldCode == customSFCheckBox.Name)
                            {
                                await CheckFieldValid(customSFCheckBox);
                            }
                        };
                    }

                    // The checkbox carries its own caption, so it goes into the caption row, and
                    // fieldIteration is lowered by one so that with the +2 below a switch takes
                    // one row. Example: a text field (rows 0 and 1), then a switch (row 2), then a
                    // date (rows 3 and 4) end with fieldIteration at 5.
                    ProcessGrid.Children.Add(customSFCheckBox, 0, labelRow);

                    var rowIndex = ProcessGrid.Children.Count - 1;

                    _fieldCodeIndexPairs.Add(fieldName, rowIndex);

                    numberScan++;
                    fieldIteration--;
                }

                fieldIteration += 2;
            }

            // Adds one auto-height row for each row index used, from 0 to fieldIteration - 1.
            for (var i = 0; i < fieldIteration; i++)
            {
                var rowDefinition = new RowDefinition { Height = GridLength.Auto };
                ProcessGrid.RowDefinitions.Add(rowDefinition);
            }

            // The loading indicator runs while the view model is busy; the MultiBinding combines
            // its sources with OR.
            activityIndicatorBinding.Bindings.Add(new Xamarin.Forms.Binding("IsBusy", BindingMode.OneWay) { Source = ViewModel });
            LoadingIndicator.SetBinding(ExtendedActivityIndicator.IsRunningProperty, activityIndicatorBinding.ProvideValue(LoadingIndicator));
        }

        protected override void OnAppearing()
        {
            // Android resizes the window for the soft keyboard while this page is shown;
            // OnDisappearing switches back to pan.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            base.OnAppearing();

            // Unsubscribing first keeps a single registration when this runs while the
            // constructor's subscription is still in place.
            MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);
            MessagingCenter.Subscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id, _scannedCodeHandler);

            if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
            {
                // DependencyService is asked up to four times in all. The provider receives this
                // page's Id, the same Id the scan message name is built from.
                var wiredScanner = DependencyService.Get<IWiredScannerProvider>();
                if (wiredScanner == null)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        wiredScanner = DependencyService.Get<IWiredScannerProvider>();
                        if (wiredScanner != null) break;
                    }
                }

                if (wiredScanner != null)
                {
                    wiredScanner.SetPageId(Id);
                }
            }

            // Only Android goes on to the Bluetooth scanner and ProviderToScanningPage.
            if (Device.RuntimePlatform != "Android")
                return;

            if (Common.CoreStandard.Helpers.Settings.ConnectToScanner)
            {
                var bluetoothScanner = DependencyService.Get<IBluetoothScannerProvider>();

                if (bluetoothScanner == null)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        bluetoothScanner = DependencyService.Get<IBluetoothScannerProvider>();
                        if (bluetoothScanner != null) break;
                    }
                }

                if (bluetoothScanner != null)
                {
                    bluetoothScanner.SetPageId(Id);
                }
            }

            ProviderToScanningPage.SetPageId(Id);
        }

        protected override void OnLoaded()
        {
            // Context-help entries receive their texts only once the page has loaded; the list is
            // then emptied so that a later load does not apply them again.
            foreach (var entry in _contextHelpEntriesToInitialize)
            {
                entry.contextHelpEntry.Text = entry.contextHelpText;
            }

            _contextHelpEntriesToInitialize = new List<(ContextHelpEntry contextHelpEntry, string contextHelpText)>();

            base.OnLoaded();
        }

        /// <summary>
        /// The value a field starts with when Content has no entry for it: 0 for numbers,
        /// DateTime.MinValue for dates (shown as an empty picker), false for switches and an empty
        /// string for every other type.
        /// </summary>
        private object getContentFieldDefaultValue(DataType type)
        {
            switch (type)
            {
                case DataType.NumericEntry:
                    return 0;

                case DataType.TextEntry:
                    return string.Empty;

                case DataType.DatePicker:
                    return DateTime.MinValue;

                case DataType.Switch:
                    return false;

                case DataType.Default:
                    return string.Empty;

                case DataType.AutoComplete:
                    return string.Empty;

                case DataType.Expression:
                    return string.Empty;

                default:
                    return string.Empty;
            }
        }

        protected override void OnDisappearing()
        {
            // While hidden, the page goes back to pan mode and has no scan handler; OnAppearing
            // restores both.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(
                Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(),
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id);

            base.OnDisappearing();
        }

        private string wrapMessageForProcessType(string messagePart)
        {
            // For a process of type X, the message name is the given part followed by X, so each
            // process type has its own message names.
            return messagePart + ViewModel.Type;
        }

        /// <summary>
        /// Stores the value under the field's upper-cased alias, or Code when it has none, but
        /// only for fields marked Remember. New documents read it back from
        /// App.MemorizedProcessFields, keyed by fieldName.
        /// </summary>
        private void tryRememberField(string fieldName, object value)
        {
            var targetContentField = ViewModel.ContentFields.Values.FirstOrDefault(f =>
                f.Remember && (string.IsNullOrEmpty(f.FieldsAlias) ? f.Code : f.FieldsAlias).ToUpper().CompareEx(fieldName));

            if (targetContentField != null)
            {
                App.MemorizedProcessFields[fieldName.ToUpper()] = value;
            }
        }
    }

    /// <summary>
    /// Closes BaseEditPage over ProcessViewModel, so ProcessEditPage derives from a non-generic
    /// type and passes its view model on to the base page.
    /// </summary>
    public class ProcessEditPageXaml : BaseEditPage<ProcessViewModel>
    {
        public ProcessEditPageXaml(ProcessViewModel processViewModel) : base(processViewModel) { }


    }
}

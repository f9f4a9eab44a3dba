/*
 * Drives a list page of documents of one process type: it loads the list through the view model,
 * builds toolbar buttons from the type's access rights and methods, and runs row menu actions,
 * multi-selection methods, scanner input and search. Most communication with other pages goes
 * through MessagingCenter. The constructor first removes earlier subscriptions with the same
 * names, then registers handlers whose names mostly carry the process type, so pages of different
 * types do not react to each other. Handlers that arrive while the page is hidden only set pending
 * flags, and OnAppearing acts on them. With a reachable network, documents come from web requests;
 * otherwise they come from a local Realm repository matched by QR code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Controls.Buttons;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Properties;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Syncfusion.XForms.TextInputLayout;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using ImageButton = Common.CoreStandard.Controls.ImageButton;
using ListView = Xamarin.Forms.ListView;
using Settings = WmsStandard.Helpers.Settings;
using WindowSoftInputModeAdjust = Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust;

namespace WmsStandard.View
{
    public partial class ProcessPage : ProcessPageXaml
    {
        /// <summary>
        /// Process type code, taken from the view model once in the constructor.
        /// </summary>
        public string ProcessType { get; }

        /// <summary>
        /// Set by the ProcessAdded message and by the filter page's close callback. OnAppearing
        /// then reloads the list and the summary grid and clears the flag, so changes made on
        /// another page apply when this page shows again.
        /// </summary>
        private bool _pendingToReRead;

        /// <summary>
        /// Row named by the last NeedRefreshProcess message. It only matters while
        /// _pendingToRefreshProcess is true, and OnAppearing re-fetches it through
        /// reReadSingleProcess.
        /// </summary>
        private WmsStandard.ViewModel.ProcessViewModel _processToRefresh;
        private bool _pendingToRefreshProcess;
        /// <summary>
        /// Index in ProcessCollection of the row that last raised ItemAppearing. onProcessAppearing
        /// compares the next index with it to tell the scroll direction.
        /// </summary>
        private int _previousProcessIndex;

        /// <summary>
        /// Header controls found by name in the list header; they stay null when the header is not
        /// a View. _searchButton and _clearButton take turns as the search layout's trailing view.
        /// </summary>
        private SfTextInputLayout _entrySearchText;
        private ExtendedEntry _inputedQrText;
        private ImageButton _searchButton;
        private ImageButton _clearButton;

        /// <summary>
        /// Characters from the wired-scanner keyboard listener, gathered until a newline ends the
        /// code.
        /// </summary>
        private string _scannedQr { get; set; }

        /// <summary>
        /// Debounce source for the scan entry. Each qualifying text change swaps in a new source
        /// and cancels the previous one, so only the latest pending delay reaches its continuation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Local store used when the constrained network is not reachable, and for moving synced
        /// rows in the OperationsInLocalDb handler.
        /// </summary>
        private readonly DocumentRealmRepository _documentsRealmRepository = DocumentRealmRepository.Instance;

        /// <summary>
        /// Time of the last scan-entry change, used to tell fast scanner bursts from manual typing.
        /// </summary>
        private DateTime _lastScanTextChanged = DateTime.Now;

        public ProcessPage(ProcessesViewModel processesViewModel) : base(processesViewModel)
        {
            ProcessType = processesViewModel.Type;

            InitializeComponent();

            // The search and QR inputs live in the list header. The header view is therefore bound
            // to the page view model, and its children are looked up by name through it.
            if (ProcessListView.Header is Xamarin.Forms.View view)
            {
                view.BindingContext = ViewModel;

                var headerList = view.FindByName<Grid>("ProcessHeaderList");
                _entrySearchText = view.FindByName<SfTextInputLayout>("SearchInputLayout");
                _inputedQrText = view.FindByName<ExtendedEntry>("InputedQrText");

                // When neither the search layout nor the QR entry is visible, the whole header
                // grid is hidden so it takes no space.
                if (!_entrySearchText.IsVisible && !_inputedQrText.IsVisible)
                {
                    headerList.IsVisible = false;
                }

                _searchButton = new ImageButton
                {
                    Image = "search_grey.png",
                    BackgroundColor = Color.Transparent,
                    Command = ViewModel.SearchButtonPressed
                };
                _entrySearchText.TrailingView = _searchButton;

                // Created now but not attached. The ChangeButton message puts it in place of the
                // search button once search text is present; ClearSearchEntry or empty text puts
                // the search button back.
                _clearButton = new ImageButton
                {
                    Image = "ic_action_cancel.png",
                    BackgroundColor = Color.Transparent,
                    Command = ViewModel.ClearButtonPressed
                };
            }

            // Start makes the scroll button target the top of the list. onProcessAppearing flips
            // the direction as the user scrolls.
            ViewModel.ScrollTo = Settings.DirectionScroll.Start;
            ButtonProcessScroll.IsVisible = false;

            // Subscriptions use Application.Current as the subscriber, so a handler left by an
            // earlier page instance under the same message name would otherwise run alongside this
            // one. Unsubscribing first removes it before registering again.
            unSubscribeFromAllMessages();
            subscribeAllMessages();

            // Registered after the other handlers. A saved row is re-fetched in place, then the
            // view model recalculates row height. The CheckPosition handler also sends this
            // message when the server asks for a re-read.
            MessagingCenter.Subscribe<ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessSaved), async (processViewModel) =>
            {
                await reReadSingleProcess(processesViewModel, processViewModel);
                ViewModel.SetRefreshingRowHeight();
            });
        }

        /// <summary>
        /// Replaces one row of ProcessCollection with a fresh copy of its document. Online, it asks
        /// the web service for that document id. Offline, it reads every local document of the type
        /// and matches by QR code and type. If nothing matches, the row is removed. A row with a
        /// blank Id triggers a full list reset instead, since there is nothing to look up.
        /// </summary>
        private async Task reReadSingleProcess(ProcessesViewModel processesViewModel, ProcessViewModel processViewModel)
        {
            if (string.IsNullOrWhiteSpace(processViewModel.Id))
            {
                ViewModel.ResetDocumentsCommand.Execute(null);
                return;
            }

            var parameters = new ProcessRetrieveParams
            {
                ProcessTypeCode = processViewModel.Type,
                DocumentId = processViewModel.Id,
            };

            List<Process> processes;

            // Starts as an empty result, so the ProcessesProperties check below also works offline
            // or when the request returns null.
            ProcessCollectionRequestResult requestResult = new ProcessCollectionRequestResult();

            if(ApplicationBase.IsConstrainedNetworkReachable)
            {
                var processesResult = await WebRequestsService.GetDocumentsList(parameters);
                requestResult = processesResult ?? new ProcessCollectionRequestResult();
                processes = requestResult.ProcessesList;
            }
            else
            {
                processes = _documentsRealmRepository.RetrieveDocuments(parameters.ProcessTypeCode);
            }

            if (processes == null || !processes.Any())
            {
                ViewModel.ProcessCollection.Remove(processViewModel);
                return;
            }

            // Online results are matched by Id and local ones by QrCode, because local documents
            // are saved with the row's Id in QrCode (see the OperationsInLocalDb handler).
            var process = ApplicationBase.IsConstrainedNetworkReachable ?
                processes.FirstOrDefault(p => p.Id.CompareEx(processViewModel.Id)) :
                processes.FirstOrDefault(p => p.QrCode.CompareEx(processViewModel.QrCode) && 
                                            p.Type.CompareEx(processesViewModel.Type));

            if (process == null)
            {
                ViewModel.ProcessCollection.Remove(processViewModel);
                return;
            }

            // Field dictionary keys are the upper-cased alias, or the upper-cased code when the
            // alias is empty: code "qty" with no alias gives "QTY", alias "Amount" gives "AMOUNT".
            // Two fields yielding the same key make ToDictionary throw. Check state and title are
            // carried over from the old row.
            var newViewModel = new ProcessViewModel(process)
            {
                AccessParams = ViewModel.ProcessProperties.AccessParams,
                ContentFields = ViewModel.ProcessProperties.Fields
                                         .ToDictionary(f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f),
                Methods = ViewModel.ProcessProperties.Methods,
                IsReadOnly = process.IsReadOnly,
                ProcessItemProperties = ViewModel.ProcessItemProperties,
                ShowMultiChoiceButton = ViewModel.ShowMultiChoiceButtons,
                IsChecked = processViewModel.IsChecked,
                Title = processViewModel.Title
            };

            // Fields the server sent for this specific document override the type-wide ones under
            // the same key scheme, so a per-document field replaces the general field with the
            // same alias or code.
            if (ApplicationBase.IsConstrainedNetworkReachable && requestResult.ProcessesProperties != null)
            {
                if (requestResult.ProcessesProperties.TryGetValue(newViewModel.Id, out var fields))
                {
                    foreach (var field in fields)
                    {
                        var key = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                        newViewModel.ContentFields[key] = field;
                    }
                }
            }

            var index = ViewModel.ProcessCollection.IndexOf(processViewModel);
            // The row may have left the collection while the request was awaited; then there is
            // nothing to replace.
            if (index < 0) { return; }

            ViewModel.ProcessCollection[index] = newViewModel;

            // MinValue makes onProcessAppearing skip the next load-more trigger once and only
            // restart its three-second timer, so replacing a row does not immediately page in
            // older data.
            _lastDateTimeOnLoading = DateTime.MinValue;
        }

        /// <summary>
        /// After a short delay the documents are loaded. The item template is then built from
        /// ProcessProperties' layout values, and the toolbar buttons are added. NeedSync reaches
        /// this page's own handler, which shows a sync button when unsynced rows exist.
        /// </summary>
        protected override async void OnLoaded()
        {
            base.OnLoaded();

            await Task.Delay(100);
            await ViewModel.LoadDocuments(true);

            var tuner = new PageTuner();
            var itemProperties = ViewModel.ProcessProperties;
            ProcessListView.ItemTemplate = tuner.TuneDataTemplate(PageListType.Processes, itemProperties.DescriptionFormatType,
                                                                                          itemProperties.MaxColumnIndex, itemProperties.MaxRowIndex);

            addProcessButtons();
            MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, Tools.Messages.NeedSync);
            reReadCellar();

            // Only UWP continues past here: it focuses the QR entry and attaches a load-more
            // handler to the list's bottom event. Other platforms page through onProcessAppearing
            // instead.
            if (Device.RuntimePlatform != Device.UWP) { return; }
            _inputedQrText?.Focus();

            ProcessListView.ScrolledToBottom += () =>
            {
                if (!(ProcessListView.ItemsSource is IList list)) return;
                // Loads older documents at most once every three seconds, and only while more data
                // exists and the view model is idle. BatchBegin and BatchCommit wrap the load in a
                // batch.
                if (!((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3) || !ViewModel.HasMoreData) { return; }
                if (ViewModel.IsBusy) { return; }

                _lastDateTimeOnLoading = DateTime.Now;

                BatchBegin();
                ViewModel.LoadPreviousElementsCommand.Execute(null);
                BatchCommit();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resize makes the Android window shrink for the keyboard while this page is shown;
            // OnDisappearing switches back to Pan.
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // Applies a reload that was requested while the page was hidden, after a new document
            // or a filter change.
            if (_pendingToReRead)
            {
                _lastDateTimeOnLoading = DateTime.MinValue;
                ViewModel?.LoadDocuments(false);
                reReadCellar();
                _pendingToReRead = false;
            }

            if (_pendingToRefreshProcess)
            {
                // The refresh runs later on the main thread; the flag is cleared right away,
                // before that refresh finishes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await reReadSingleProcess(ViewModel, _processToRefresh);
                });

                _pendingToRefreshProcess = false;
            }

            if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
            {
                // The global scanner instance is fetched up to four times in all (one try plus
                // three retries), with no delay between tries.
                var wiredScanner = DependencyService.Get<IWiredScannerProvider>(DependencyFetchTarget.GlobalInstance);
                if (wiredScanner == null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        wiredScanner = DependencyService.Get<IWiredScannerProvider>(DependencyFetchTarget.GlobalInstance);
                        if (wiredScanner != null) { break; }
                    }
                }
                if (wiredScanner != null)
                {
                    // Passes this page's Id, the same Id that forms the BarcodeScanedOnPage
                    // message name subscribed in subscribeAllMessages.
                    wiredScanner.SetPageId(Id);
                }
            }

            // The Bluetooth scanner and ProviderToScanningPage are registered only on Android.
            if (Device.RuntimePlatform != Device.Android) { return; }

            if (Common.CoreStandard.Helpers.Settings.ConnectToScanner)
            {
                var provider = DependencyService.Get<IBluetoothScannerProvider>(DependencyFetchTarget.GlobalInstance);
                if (provider == null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        provider = DependencyService.Get<IBluetoothScannerProvider>(DependencyFetchTarget.GlobalInstance);
                        if (provider != null) { break; }
                    }
                }
                if (provider != null)
                {
                    provider.SetPageId(Id);
                }
            }
            ProviderToScanningPage.SetPageId(Id);
        }

        /// <summary>
        /// Empties the search text and shows the search icon again in place of the clear icon.
        /// Nothing happens unless the layout's input is an AutoSelectionEntry.
        /// </summary>
        private void ClearSearchEntry()
        {
            if (_entrySearchText.InputView is AutoSelectionEntry entry)
            {
                entry.Text = string.Empty;
                _entrySearchText.TrailingView = _searchButton;
            }
        }

        /// <summary>
        /// Walks a label queue one print page at a time. The first label is the one just printed
        /// and is dropped; the next is shown with a callback that repeats this. With [A, B, C], the
        /// first page shows A; after it closes, B follows, then C. After C the list is empty and
        /// navigation pops.
        /// </summary>
        private void OpenNextPrintPage(IList<string> labels)
        {
            labels.RemoveAt(0);

            if (!labels.Any()) { Navigation.SmartPop(); return; }

            Navigation.SmartPush(new LocalPrintPage(labels.First(), () =>
            {
                OpenNextPrintPage(labels);
            }));
        }

        /// <summary>
        /// Incoming notification payloads go to shared processing together with this page's view
        /// model.
        /// </summary>
        protected override void OnIncomingPayload(NotificationPayload payload)
        {
            NotificationPayloadWork.OnIncomingProcessesPayloadExec(payload, ViewModel);
        }

        protected override void OnDisappearing()
        {
            Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);

            base.OnDisappearing();
        }

        /// <summary>
        /// Shows a row's menu actions as an action sheet and runs the chosen one. Built-in entries
        /// are recognized by their localized captions. Any other caption is looked up by Name as a
        /// single-row method. The MoreProcessOptions handler locks navigation around this call and
        /// refreshes the list afterwards.
        /// </summary>
        private async Task moreProcessOptionsHandler(WmsStandard.ViewModel.ProcessViewModel processViewModel)
        {
            Dictionary<string, string> menuActions = processViewModel.MenuActions;

            var properties = ViewModel.ProcessProperties;

            if (menuActions.Any())
            {
                var actionResult = await UserDialogs.Instance.ActionSheetAsync(WmsResources.ChooseAction, WmsResources.Cancel, null, null, menuActions.Keys.ToArray());

                // Cancel or a blank result, such as a dismissed sheet, ends without action.
                if (actionResult.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(actionResult)) { return; }

                if (actionResult.CompareEx(WmsResources.Edit))
                {
                    editProcess(processViewModel);
                }

                else if (actionResult.CompareEx(WmsResources.OpenPositions))
                {
                    // Navigation is unlocked here before OpenProcess is sent, rather than waiting
                    // for the caller's delayed unlock.
                    Navigation.UnLockNavigation();
                    openPositions(processViewModel);
                }

                else if (actionResult.CompareEx(WmsResources.Delete))
                {
                    var confirmed = await DisplayAlert(WmsResources.DeleteQuestion, null, WmsResources.Yes, WmsResources.No);
                    if (!confirmed) { return; }

                    // An online delete goes through the web service with the row's keys and
                    // content. The row is removed only when the request returned a result without
                    // error.
                    if (ApplicationBase.IsConstrainedNetworkReachable)
                    {
                        var process = new Process
                        {
                            Type = processViewModel.Type,
                            Id = processViewModel.Id,
                            AutoCompleteContent = processViewModel.AutoCompleteContent,
                            Content = processViewModel.Content,
                            AdditionalKeys = processViewModel.AdditionalKeys
                        };
                        var result = await WebRequestsService.DeleteDocument(process);
                        var requestHandlingResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
                        {
                            RequestResult = result,
                            IsAwaitingClosureOnErrorMessage = true
                        });

                        if (requestHandlingResult.IsNull)
                        {
                            UserDialogs.Instance.Toast(WmsResources.RequestResultIsNull);
                            return;
                        }

                        if (requestHandlingResult.HasError) { return; }

                        ViewModel.ProcessCollection.Remove(processViewModel);
                        reReadCellar();
                        return;
                    }

                    // An offline delete identifies the local document by type and QR code, which
                    // is how local documents are stored.
                    var document = new Process { Type = processViewModel.Type, QrCode = processViewModel.QrCode };

                    var result2 = _documentsRealmRepository.DeleteDocument(document);
                    if (!result2) { return; }

                    ViewModel.ProcessCollection.Remove(processViewModel);
                    reReadCellar();
                    return;
                }

                else if (actionResult.CompareEx(WmsResources.ViewAttachments))
                {
                    openAttachment(processViewModel);
                }

                else if (actionResult.CompareEx(WmsResources.AddPhoto))
                {
                    // A cancelled capture yields null and ends quietly. Otherwise the file is
                    // uploaded as an attachment of the row's document under the type's source
                    // code.
                    var mediaFile = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = Settings.PhotoSize,
                        CompressionQuality = 90
                    });

                    if (mediaFile == null) { return; }

                    var path = mediaFile.Path;

                    var result = await OriginalRepository.ProcessAddAttachment(processViewModel.Process,
                                                                               properties.SourceCode,
                                                                               processViewModel.KeyValue,
                                                                               path, string.Empty);
                    if (!result.Success) { return; }
                    UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                }

                else if (actionResult.CompareEx(WmsResources.AddVideo))
                {
                    // Video passes Settings.MediaType as the attachment's media type, where photos
                    // pass an empty string.
                    var mediaFile = await CameraService.TakeVideoAsync(new StoreVideoOptions());

                    if (mediaFile == null) { return; }

                    var path = mediaFile.Path;

                    var result = await OriginalRepository.ProcessAddAttachment(processViewModel.Process,
                                                                               properties.SourceCode,
                                                                               processViewModel.KeyValue,
                                                                               path, Settings.MediaType);
                    if (!result.Success) { return; }
                    UserDialogs.Instance.Toast(WmsResources.VideoUploaded);
                }

                else if (actionResult.CompareEx(WmsResources.AttachAttachment))
                {
                    // Storage permission is needed before the file picker. An empty path means no
                    // usable file came back, and the user is told.
                    var accessChecked = await PermissionsHelper.CheckAndSetPermission(Permission.Storage);
                    if (!accessChecked) { return; }

                    var filePathProvider = DependencyService.Get<IFilePathProvider>(DependencyFetchTarget.GlobalInstance);
                    var filePath = await filePathProvider.PickFileAsync();
                    if(string.IsNullOrEmpty(filePath))
                    {
                        await DisplayAlert(string.Empty, WmsResources.CantAttachFile, WmsResources.Ok);
                        return;
                    }

                    var result = await OriginalRepository.ProcessAddAttachment(processViewModel.Process,
                                                                               properties.SourceCode,
                                                                               processViewModel.KeyValue,
                                                                               filePath,
                                                                               string.Empty);
                    if (!result.Success) { return; }
                    
                    UserDialogs.Instance.Toast(WmsResources.AttachmentUploaded);
                }

                else if (actionResult.CompareEx(WmsResources.RecognizeImage))
                {
                    var mediaFile = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.Large, //for best quality of recognition
                        CompressionQuality = 90
                    });

                    if (mediaFile == null) { return; }

                    var path = mediaFile.Path;

                    // The photo is sent for OCR against the document Id instead of being stored as
                    // a normal attachment.
                    var success = await AttachmentHelper.UploadForOcrRecognizeText(processViewModel.Id, string.Empty, path);
                    if (!success) { return; }

                    UserDialogs.Instance.Toast(WmsResources.PhotoWasRecognized);
                }

                else
                {
                    // Any other caption names a server method. Methods flagged for multi-choice
                    // are excluded here, and a method without a code ends the action.
                    var method = properties?.Methods?.FirstOrDefault(m => m.Name.CompareEx(actionResult) && !m.AvailableInMultiChoice);
                    if (string.IsNullOrWhiteSpace(method?.Code)) { return; }

                    var process = new Process
                    {
                        Id = processViewModel.Id,
                        Type = processViewModel.Type,
                        Content = processViewModel.Content,
                        AutoCompleteContent = processViewModel.AutoCompleteContent
                    };

                    // The user is asked only when the server's confirmation check succeeds, using
                    // the server's message if given and the generic run text otherwise. If the
                    // check itself fails, no prompt is shown and the call proceeds.
                    if(method.NeedConfirmation)
                    {
                        var confirmationResult = await WebRequestsService.CheckProcessMethodConfirmation(process, method.Code);
                        if (confirmationResult.Success)
                        {
                            var message = string.Format(WmsResources.RunMethod, method.Name);
                            if (!string.IsNullOrEmpty(confirmationResult.SuccessMessage))
                                message = confirmationResult.SuccessMessage;

                            var confirmed = await DisplayAlert(message, null, WmsResources.Yes, WmsResources.No);
                            if (!confirmed) { return; }
                        }
                    }

                    // BlockScreen methods run behind a loading overlay. Either way, the result
                    // goes through handleMethodResult for errors, printing and re-read.
                    var actionResultParams = method.BlockScreen
                        ? await WebRequestsService.CallProcessMethod(process, method.Code, Settings.PrintAddress).ExecuteWithLoading(Common.CoreStandard.Properties.Resources.Execution)
                        : await WebRequestsService.CallProcessMethod(process, method.Code, Settings.PrintAddress);

                    handleMethodResult(actionResultParams, processViewModel);
                }
            }
        }

        /// <summary>
        /// The toolbar order follows the call order: refresh (UWP only), add, multi-choice toggle,
        /// selection menu, then filter when the type has filter fields.
        /// </summary>
        private void addProcessButtons()
        {
            tryAddRefreshButton();
            tryAddProcessAdditionButton();
            tryAddMultiChoiceButton();
            setMultiChoiceMenuButton();
            if (ViewModel.ProcessProperties?.FilterFields?.Count > 0)
            {
                tryAddFilterList();
            }
        }

        private void tryAddFilterList()
        {
            // UWP uses the plain filter icon and other platforms the white one.
            var filterButton = new ToolbarItem
            {
                Text = WmsResources.Filter,
                IconImageSource = Device.RuntimePlatform == Device.UWP
                                    ? "filter_list.png"
                                    : "filter_list_white.png",
            };

            // The busy guard stops a double tap from pushing two filter pages. The page's close
            // callback only sets _pendingToReRead, so the reload waits for OnAppearing.
            filterButton.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy) { return; }

                using (new Busy(ViewModel))
                {
                    Navigation.SmartPush(new FilterPage(new FilterViewModel(ViewModel.ProcessProperties.FilterFields,
                                                                            ViewModel.AdditionalFilter,
                                                                            new Process { Type = ViewModel.Type })
                                                            , () =>
                                                            {
                                                                _pendingToReRead = true;
                                                            }, null, ViewModel));
                }
            };

            ToolbarItems.Add(filterButton);
        }

        /// <summary>
        /// The manual refresh button exists only on UWP, where it runs ResetDocumentsCommand.
        /// </summary>
        private void tryAddRefreshButton()
        {
            if (Device.RuntimePlatform != Device.UWP) { return; }

            var button = new ToolbarItem
            {
                Text = WmsResources.Refresh,
                IconImageSource = "refresh_white.png",
            };

            button.Clicked += (sender, args) => { ViewModel.ResetDocumentsCommand.Execute(null); };

            ToolbarItems.Add(button);
        }

        /// <summary>
        /// Shown only when AccessParams.CanAdd is true; a null ProcessProperties or AccessParams
        /// counts as false.
        /// </summary>
        private void tryAddProcessAdditionButton()
        {
            var properties = ViewModel.ProcessProperties;
            var canAdd = properties?.AccessParams?.CanAdd == true;

            if (!canAdd) { return; }

            var button = new ToolbarItem
            {
                Text = WmsResources.AddDocument,
                IconImageSource = "plus.png",
            };

            button.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy) { return; }

                using (new Busy(ViewModel))
                {
                    var type = ViewModel.Type;

                    var process = new Process { Description = WmsResources.NewDocument, Type = type };
                    var processViewModel = new ProcessViewModel(process, ViewModel.ProcessProperties)
                    {
                        EditMode = Settings.EditMode.Add,
                        ProcessItemProperties = ViewModel.ProcessItemProperties
                    };

                    // The new, unsaved view model is added to Elements before its edit page opens
                    // in Add mode.
                    ViewModel.Elements.Add(processViewModel);
                    Navigation.PushAsync(new ProcessEditPage(processViewModel, null));
                }
            };

            ToolbarItems.Add(button);
        }

        /// <summary>
        /// Adds the multi-selection toggle when the type allows it. Each tap flips
        /// ShowMultiChoiceButtons on the list and on every element, then adds or removes the
        /// selection menu button to match. The MultiSelectionModeState message performs the same
        /// toggle.
        /// </summary>
        private void tryAddMultiChoiceButton()
        {
            var properties = ViewModel.ProcessProperties;
            var hasMultiSelect = properties?.AccessParams?.HasMultiChoice == true;

            if (!hasMultiSelect) { return; }

            var menuButton = new ToolbarItem
            {
                Text = WmsResources.MultiChoice,
                IconImageSource = "multi_choice.png",
            };

            menuButton.Clicked += (sender, args) =>
            {
                var value = !ViewModel.ShowMultiChoiceButtons;
                ViewModel.ShowMultiChoiceButtons = value;
                foreach (var item in ViewModel.Elements)
                {
                    item.ShowMultiChoiceButton = value;
                }
                setMultiChoiceMenuButton();
                var label = value ? WmsResources.Enabled : WmsResources.Disabled;
                UserDialogs.Instance.Toast($"{label} {WmsResources.MultiSelectionMode}");
            };

            ToolbarItems.Add(menuButton);
        }

        /// <summary>
        /// Keeps the selection menu button in step with the mode. The button is present only while
        /// multi-selection is on and multi-choice actions exist; otherwise it is removed by its
        /// caption.
        /// </summary>
        private void setMultiChoiceMenuButton()
        {
            if (ViewModel.ShowMultiChoiceButtons && ViewModel.MultipleChoiceMenuActions.Any())
            {
                var button = new ToolbarItem
                {
                    Text = WmsResources.SelectionMenu,
                    IconImageSource = "more.png",
                };

                button.Clicked += (sender, args) =>
                {
                    // Navigation is locked while the menu runs; multiChoiceMenuButtonClicked
                    // releases it, with a delay on most exits.
                    Navigation.LockNavigation();
                    multiChoiceMenuButtonClicked();
                };

                ToolbarItems.Add(button);
            }
            else
            {
                var item = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SelectionMenu));
                if (item != null) 
                    ToolbarItems.Remove(item);
            }
        }

        /// <summary>
        /// Runs a server method for the checked rows, or for all loaded rows after confirmation
        /// when none is checked. If required, the server first narrows which actions apply; then
        /// the user picks one, whose caption maps to a method code through
        /// MultipleChoiceMenuActions. A method with multi-edit fields opens a multi-edit page
        /// instead of calling the server, unless it is BlockScreen.
        /// </summary>
        private async void multiChoiceMenuButtonClicked()
        {
            var checkedItems = ViewModel.Elements.Where((i) => i.IsChecked);

            // Checked rows are copied into plain Process objects here, before any await, so later
            // check changes do not alter the request.
            List<Process> processes = checkedItems.Select(checkedItemViewModel =>
                new Process
                {
                    Id = checkedItemViewModel.Id,
                    Type = checkedItemViewModel.Type,
                    Content = checkedItemViewModel.Content,
                    AutoCompleteContent = checkedItemViewModel.AutoCompleteContent,
                    NeedSaveConfirmation = checkedItemViewModel.NeedSaveConfirmation
                }).ToList();

            var availableCodes = ViewModel.MultipleChoiceMenuActions.Keys.ToArray();

            var properties = ViewModel.ProcessProperties;
            var checkAvailable = properties?.AccessParams?.CheckMultiMethodAccess == true;
            // When required, only the keys the server reports for these documents stay in the
            // sheet: keys [A, B, C] with a server answer of [B] leave [B]. An unsuccessful request
            // yields an empty list, which leaves no actions.
            if (checkAvailable)
            {
                var availableMethods = await getAvailableMethods(processes, availableCodes);
                if (availableMethods != null)
                {
                    availableCodes = availableCodes.Where(key => availableMethods.Contains(key)).ToArray();
                }
            }
            
            // Stays empty when no actions remain, so the check below unlocks navigation and
            // returns after the alert.
            var itemSelected = string.Empty;

            if (availableCodes.Any())
            {
                itemSelected = await UserDialogs.Instance.ActionSheetAsync(WmsResources.ChooseAction, WmsResources.Cancel, null, null, availableCodes);
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(WmsResources.NoActions, null, null);
            }

            if (itemSelected.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(itemSelected))
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // The sheet returns the caption, and the dictionary turns it into the method code.
            ViewModel.MultipleChoiceMenuActions.TryGetValue(itemSelected, out var code);
            
            if (string.IsNullOrWhiteSpace(code))
            {
                Navigation.UnLockNavigation(500);
                return;
            }
            
            var method = properties?.Methods?.FirstOrDefault(m => m.Code.CompareEx(code) && m.AvailableInMultiChoice);
            if (method == null)
            {
                return;
            }

            // With no checked rows, a yes applies the method to every element currently loaded.
            if (processes.Count == 0)
            {
                var answer = await DisplayAlert(WmsResources.RunMethodForAllDocuments, null, WmsResources.Yes, WmsResources.No);

                if (!answer)
                {
                    Navigation.UnLockNavigation(150);
                    return;
                }
                
                var allItems = ViewModel.Elements; 
                processes = allItems.Select(checkedItemViewModel =>
                    new Process
                    {
                        Id = checkedItemViewModel.Id,
                        Type = checkedItemViewModel.Type,
                        Content = checkedItemViewModel.Content,
                        AutoCompleteContent = checkedItemViewModel.AutoCompleteContent
                    }).ToList();
            }

            if (method.NeedConfirmation)
            {
                var confirmationResult = await WebRequestsService.CheckProcessMultyMethodConfirmation(processes, method.Code);
                if (confirmationResult.Success)
                {
                    var message = string.Format(WmsResources.RunMethod, method.Name);
                    if (!string.IsNullOrEmpty(confirmationResult.SuccessMessage))
                        message = confirmationResult.SuccessMessage;

                    var confirmed = await DisplayAlert(message, null, WmsResources.Yes, WmsResources.No);
                    if (!confirmed)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }
                }
            }

            ProcessMethodRequestResult methodResult;

            // BlockScreen takes precedence: such a method is called directly behind a loading
            // overlay, even if it also lists multi-edit fields.
            if (method.BlockScreen)
            {
                methodResult = await WebRequestsService.CallMultipleProcessMethod(processes, code, Settings.PrintAddress)
                                .ExecuteWithLoading(Common.CoreStandard.Properties.Resources.Execution);
            }

            else if (method.AvailableInMultiEditing && method.FieldsListForMultiEditing != null && method.FieldsListForMultiEditing.Any())
            {
                // Multi-edit hands the documents and the method code to the edit page and returns
                // without calling the server here.
                Navigation.UnLockNavigation();
                callMultiEditPage(processes, method);
                return;
            }

            else
            {
                methodResult = await WebRequestsService.CallMultipleProcessMethod(processes, code, Settings.PrintAddress);
            }

            // The first checked row supplies the Id for a printed label; with none checked, the Id
            // is null.
            handleMethodResult(methodResult, ViewModel.Elements.Where(i => i.IsChecked).FirstOrDefault());

            Navigation.UnLockNavigation(500);
        }

        /// <summary>
        /// Asks the server which multi-choice method codes apply to the given documents. An
        /// unsuccessful result gives an empty list.
        /// </summary>
        private async Task<List<string>> getAvailableMethods(List<Process> processes, IEnumerable<string> methodCodes)
        {
            List<string> availableMethods = new List<string>();
            var availableMethodsResult = await WebRequestsService.GetItemAvailableMultyMethods(processes, methodCodes.ToList());

            if(availableMethodsResult.Success)
            {
                availableMethods = availableMethodsResult.AvailableMethodsCodes;
            }

            return availableMethods;
        }

        /// <summary>
        /// Builds a placeholder document (Id "0", empty description) in MultiEdit mode, whose
        /// fields are only those the method lists for multi-editing. The edit page receives the
        /// real documents and the method code separately, and a save resets the document list.
        /// </summary>
        private void callMultiEditPage(List<Process> processes, Method method)
        {
            var process = new Process
            {
                Id = "0",
                Type = ViewModel.Type,
                Title = ViewModel.Title,
                Description = string.Empty,
                DescriptionInGrid = new List<FieldDescriptionInGrid>()
            };
            var processViewModel = new ProcessViewModel(process, Settings.EditMode.MultiEdit)
            {
                NeedSaveConfirmation = processes.FirstOrDefault()?.NeedSaveConfirmation == true
            };

            var properties = ViewModel.ProcessProperties;
            if (properties != null)
            {
                processViewModel.AccessParams = properties.AccessParams;
                var newFields = new Dictionary<string, ContentField>();
                var propertiesCodes = method.FieldsListForMultiEditing;

                // A field matches by alias first, then by code, and is keyed in upper case. With
                // the list ["Amount", "qty"], a field with code "qty" and alias "Amount" is added
                // once, as "AMOUNT". Two fields producing the same key make Dictionary.Add throw.
                foreach (var field in properties.Fields)
                {
                    if (propertiesCodes.Contains(field.FieldsAlias))
                    {
                        newFields.Add(field.FieldsAlias.ToUpper(), field);
                        continue;
                    }

                    if (propertiesCodes.Contains(field.Code))
                    {
                        newFields.Add(field.Code.ToUpper(), field);
                    }
                }

                processViewModel.ContentFields = newFields;
            }

            ProcessEditPage processEditPage = new ProcessEditPage(processViewModel, () =>
            {
                ViewModel.ResetDocumentsCommand.Execute(null);
            },
            processes,
            method.Code);

            Navigation.SmartPush(processEditPage);
        }

        /// <summary>
        /// Shared by single and multi-row methods. Errors are shown by RequestHandler and stop
        /// processing. A returned ZPL label is printed against the row's Id, and a ReRead flag
        /// starts the list's refresh and records the time.
        /// </summary>
        private async void handleMethodResult(ProcessMethodRequestResult methodResult, WmsStandard.ViewModel.ProcessViewModel processViewModel)
        {
            var requestHandlingResult = RequestHandler.HandleRequestResult(new RequestHandlingParameters
            {
                RequestResult = methodResult,
                IsAwaitingClosureOnErrorMessage = true
            });

            if (requestHandlingResult.HasError) { return; }

            var label = methodResult?.ZplLabel;
            if (!string.IsNullOrWhiteSpace(label))
                ReportPrinter.Print(processViewModel?.Id, label);

            if ((methodResult?.ReRead) == true)
            {
                ProcessListView.BeginRefresh();
                ViewModel.LastRefresh = DateTime.Now;
            }
        }
        
        /// <summary>
        /// Fills the summary grid under the list with caption/value pairs that CellarAggregator
        /// computes from the cellar rules over the current rows. The grid is hidden first and stays
        /// hidden when there are no rules.
        /// </summary>
        private void reReadCellar()
        {
            CellarGrid.IsVisible = false;

            if (ViewModel.CellarRuleList == null || !ViewModel.CellarRuleList.Any()) { return; }

            var cellarRules = ViewModel.CellarRuleList;

            var r = 0;
            var i = 0;

            try
            {
                var cellarTexts = CellarAggregator.GetCellarText(cellarRules, ViewModel.ProcessCollection.Cast<ICellarItem>().ToList());
                
                // Later calls update the existing labels in place. Children are taken in pairs per
                // row, caption then value, so i moves by two per pair, and a pair is written only
                // when both children exist. With three rows (six children) and four pairs, the
                // first three pairs update children 0 to 5 and the fourth is dropped.
                if (CellarGrid.Children.Any())
                {
                    foreach (var cellarText in cellarTexts)
                    {
                        if (CellarGrid.Children.Count() >= i + 2)
                        {
                            var test = CellarGrid.Children[i];
                            if (test != null)
                            {
                                if (test is Label ll)
                                {
                                    ll.Text = cellarText.Item1;
                                }
                            }

                            i++;

                            test = CellarGrid.Children[i];
                            if (test != null)
                            {
                                if (test is Label ll)
                                {
                                    ll.Text = cellarText.Item2;
                                }
                            }

                            i++;
                        }
                    }
                }
                else
                {
                    // The first call builds one auto-height row per pair, with the caption in
                    // column 0 and the value in column 1.
                    foreach (var cellarText in cellarTexts)
                    {
                        CellarGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        var label1 = new Label() { Text = cellarText.Item1, HorizontalTextAlignment = TextAlignment.Start };
                        var label2 = new Label() { Text = cellarText.Item2, HorizontalTextAlignment = TextAlignment.Start };
                        CellarGrid.Children.Add(label1, 0, r);
                        CellarGrid.Children.Add(label2, 1, r);
                        r++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the grid is still shown afterwards.
                LogHelper.WriteToLog(GetType().Name + " reReadCellar : ", ex.InnerException?.StackTrace, "");
            }

            CellarGrid.IsVisible = true;
        }

        /// <summary>
        /// Opening a document's positions is requested through the OpenProcess message rather than
        /// by navigating here.
        /// </summary>
        private void openPositions(WmsStandard.ViewModel.ProcessViewModel processViewModel)
        {
            MessagingCenter.Send(processViewModel, Tools.Messages.OpenProcess);
        }

        /// <summary>
        /// Read-only documents open the same edit page in ReadOnly mode.
        /// </summary>
        private void editProcess(WmsStandard.ViewModel.ProcessViewModel processViewModel)
        {
            processViewModel.EditMode = processViewModel.IsReadOnly ? Settings.EditMode.ReadOnly : Settings.EditMode.Edit;
            Navigation.PushAsync(new ProcessEditPage(processViewModel, null), true);
        }

        /// <summary>
        /// Time of the last load-more, or MinValue after a reset. It gates both the scroll arrow
        /// and load-more to once per three seconds.
        /// </summary>
        DateTime _lastDateTimeOnLoading = DateTime.Now;
        /// <summary>
        /// ItemAppearing handler: sets the scroll button from the scroll direction and, when the
        /// last item appears, loads older data.
        /// </summary>
        private void onProcessAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item as WmsStandard.ViewModel.ProcessViewModel;
            var index = ViewModel.ProcessCollection.IndexOf(item);

            // When the eighth row (index 7) appears, the search field loses focus once the user
            // has scrolled a little.
            if (index == 7)
            {
                EntrySearchText.Unfocus();
            }

            // Direction is inferred from ItemAppearing order. An index at or beyond the previous
            // one means scrolling down, so the button points down and targets the end; a smaller
            // index points it up. For example, previous 10 and now 12 gives down, while now 5
            // gives up.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3)
            {
                if (index >= _previousProcessIndex)
                {
                    ButtonProcessScroll.IsVisible = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ButtonProcessScroll.ImageSource = "down.png";
                        ButtonProcessScroll.BackgroundColor = Color.LightGray;
                    }
                    else ButtonProcessScroll.ImageSource = "down_white.png";
                    ViewModel.ScrollTo = Settings.DirectionScroll.Finish;
                }
                else
                {
                    ButtonProcessScroll.IsVisible = true;
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ButtonProcessScroll.ImageSource = "up.png";
                        ButtonProcessScroll.BackgroundColor = Color.LightGray;
                    }
                    else ButtonProcessScroll.ImageSource = "up_white.png";
                    ViewModel.ScrollTo = Settings.DirectionScroll.Start;
                }
            }
            // The same index as before means no movement, so the button hides.
            if (index == _previousProcessIndex)
            {
                ButtonProcessScroll.IsVisible = false;
            }

            _previousProcessIndex = index;

            // Load-more applies only when the binding context is a timeline view model.
            if (!(BindingContext is TimelineViewModelBase<WmsStandard.ViewModel.ProcessViewModel> gpsTimelineViewModel)) { return; }

            if (!(ProcessListView.ItemsSource is IList list)) return;
            // Only the last item of ItemsSource triggers loading, at most once every three
            // seconds, while HasMoreData is true and the model is idle.
            if (!((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3) || !gpsTimelineViewModel.HasMoreData || e.Item != list[list.Count - 1]) { return; }
            if (gpsTimelineViewModel.IsBusy) { return; }
            // After a reset (MinValue), the first trigger only restarts the timer without loading.
            if (_lastDateTimeOnLoading == DateTime.MinValue) { _lastDateTimeOnLoading = DateTime.Now; return; };

            _lastDateTimeOnLoading = DateTime.Now;

            BatchBegin();
            gpsTimelineViewModel.LoadPreviousElementsCommand.Execute(null);
            BatchCommit();
        }

        /// <summary>
        /// Loads the document's attachments behind a loading overlay and opens them in a
        /// documentation page on the main thread. A null or empty result shows a toast instead.
        /// </summary>
        private async void openAttachment(WmsStandard.ViewModel.ProcessViewModel process)
        {
            if (process == null) { return; }

            var properties = ViewModel.ProcessProperties;
            var key = process.KeyValue;

            var originals = await OriginalRepository.LoadOriginals(key, properties.SourceCode)
                            .ExecuteWithLoading(WmsResources.Loading);
            
            if (originals == null ) 
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
                await Task.Delay(50);

                return; 
            }

            var originalModels = originals.Select(attachment => new AttachmentViewModel(attachment, key, properties.SourceCode)).ToList();

            if (originalModels.Any())
            {
                string title = string.Format(WmsResources.AttachmentsTo, process.Title);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new TaskDocumentationPage(originalModels, title), false);
                });
            }
            else
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
            }
        }

        /// <summary>
        /// Clearing the selection keeps the tapped row from staying highlighted and lets the same
        /// row be tapped again.
        /// </summary>
        private void processListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ProcessListView.SelectedItem = null;
        }

        /// <summary>
        /// Enter in the QR entry sends its text to the view model; the text is cleared only when
        /// the scan was handled.
        /// </summary>
        private async void onScanEntryCompleted(object sender, EventArgs e)
        {
            if (_inputedQrText != null)
            {
                var result = await ViewModel.HandleScanResult(_inputedQrText.Text);
                if (result)
                {
                    _inputedQrText.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// searchBarChange returns an Action. Task.Run runs it off the UI thread, and the Action
        /// immediately posts the real work back to the main thread.
        /// </summary>
        private void onSearchEntryCompleted(object sender, EventArgs e)
        {
            Task.Run(searchBarChange());
        }

        private void onScanEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var now = DateTime.Now;
            var elapsedMilliseconds = (now - _lastScanTextChanged).TotalMilliseconds;
            _lastScanTextChanged = now;
            // changeSize counts the added characters, with null old text counted as empty: "AB" to
            // "ABC" gives 1, pasting eight characters into empty text gives 8, and any deletion is
            // negative and ignored.
            var changeSize = e.NewTextValue.Length - (e.OldTextValue?.Length ?? 0);

            if (changeSize < 0) { return; }
            if (changeSize == 1 && elapsedMilliseconds > 100) { return; } // [!]: esta es la parte de vuelta al teclado manual. si una nueva letra ha sido introducida debe llegar en el minimo lapso.

            // Cancels the previous pending delay and starts a new 2.5-second one.
            // OnlyOnRanToCompletion means cancelled delays never run their continuation, so the
            // text is handled once, 2.5 seconds after the last qualifying change, on the UI
            // context captured here.
            var source = Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource());
            source.Cancel();
            Task.Delay(TimeSpan.FromSeconds(2.5), _cancellationTokenSource.Token)
                .ContinueWith(async _ =>
                    {
                        // [!]: en el caso del scanner wifi llega la rafaga entera de caracteres (a veces tarda en llegar algún caracter final)
                        // [!]: esperemos dos segundos y enviamos el pedazo considerado rato muerto en el teclado.

                        if (_inputedQrText == null) { return; }

                        await ViewModel.HandleScanResult(_inputedQrText.Text);
                    }, CancellationToken.None,
                     TaskContinuationOptions.OnlyOnRanToCompletion,
                     TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Mirrors the search text into the view model on every change and restores the search icon
        /// when the text becomes empty.
        /// </summary>
        private void onSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_entrySearchText.InputView is AutoSelectionEntry autoSelectEntry)
            {
                ViewModel.SearchText = autoSelectEntry.Text;
                if (string.IsNullOrEmpty(autoSelectEntry.Text))
                {
                    _entrySearchText.TrailingView = _searchButton;
                }
            }

            //When the search bar is cleared - reset the list
            if (!string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrEmpty(e.OldTextValue)) { return; }

            // Only a change from non-empty to empty gets here: "abc" to "" resets the list, while
            // "" to "a" or "ab" to "a" does not. Other searches wait for Completed or the search
            // button.
            Task.Run(searchBarChange());
        }

        /// <summary>
        /// Copies the current search text and resets the documents on the main thread, so both
        /// callers end in the same reload.
        /// </summary>
        private Action searchBarChange()
        {
            return new Action(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_entrySearchText.InputView is AutoSelectionEntry autoSelectEntry)
                    {
                        ViewModel.SearchText = autoSelectEntry.Text;
                        ViewModel.ResetDocumentsCommand.Execute(null);
                    }
                });
            });
        }

        /// <summary>
        /// Gathers characters from the keyboard listener into _scannedQr. The page itself is the
        /// subscriber, and its old registration is removed first so repeated calls do not stack
        /// handlers.
        /// </summary>
        private void subscribeExternalScanner()
        {
            //Arriving string is very fast, and keyboard is listening this 
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener);
            MessagingCenter.Subscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener, (sender, args) =>
            {
                // While the QR entry is focused, the buffer is emptied and characters are not
                // gathered; the entry's own handlers deal with that input.
                if (InputedQrText.IsFocused)
                {
                    _scannedQr = string.Empty;
                    return;
                }

                if (args != '\n')
                {
                    _scannedQr += args;
                    return;
                }

                //[!]: \n required for scanner, if its null - skipping action
                if (string.IsNullOrWhiteSpace(_scannedQr)) { return; }

                // A buffer of 'A', 'B', '1' followed by a newline handles "AB1" without awaiting
                // it, shows it in a toast, and starts a new code.
                var detectTask = ViewModel.HandleScanResult(_scannedQr);
                UserDialogs.Instance.Toast(_scannedQr);

                _scannedQr = string.Empty;
            });
        }

        /// <summary>
        /// Registers every page-level message handler. Most names get the process type appended, so
        /// only pages of the same type react. ChangeButton, ClearSearchEntry, UnfocusSearchBar,
        /// OperationsInLocalDb and NeedSync are shared across types. unSubscribeFromAllMessages
        /// must list the same names and generic types to undo these.
        /// </summary>
        private void subscribeAllMessages()
        {
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessAdded),
                (processViewModel) =>
            {
                _pendingToReRead = true;
            });

            // Refreshing one row is deferred to OnAppearing, and only the most recent row is kept.
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.NeedRefreshProcess),
               (processViewModel) =>
               {
                   _pendingToRefreshProcess = true;
                   _processToRefresh = processViewModel;
               });

            // Marks the row selected and scrolls it to the top without animation on the main
            // thread.
            MessagingCenter.Subscribe<ProcessesViewModel, WmsStandard.ViewModel.ProcessViewModel>
                (Application.Current, wrapMessageForProcessType(Tools.Messages.LocateProcess),
                    (sender, process) =>
                    {
                        process.IsSelected = true;
                        Device.BeginInvokeOnMainThread(() => ProcessListView.ScrollTo(process, ScrollToPosition.Start, false));
                    });

            // Moves synced rows between the list and the local store. Offline, rows with IsSync
            // are saved locally with their Id as QrCode. Online, local documents of this type with
            // IsSync are deleted. The list is then reloaded, and NeedSync re-evaluates the sync
            // button.
            MessagingCenter.Subscribe<ApplicationBase>(Application.Current, Tools.Messages.OperationsInLocalDb, async (processViewModel) =>
            {
                if(!ApplicationBase.IsConstrainedNetworkReachable)
                {
                    var itemsToSave = ViewModel.ProcessCollection.Where(process => process.IsSync);
                    foreach (var item in itemsToSave)
                    {
                        var process = new Process
                        {
                            QrCode = item.Id,
                            Type = item.Type,
                            Description = item.Description,
                            DescriptionInGrid = item.DescriptionInGrid,
                            Content = item.Content,
                            StripHexColor = item.StripHexColor,
                            Title = ViewModel.Title,
                            TimeStamp = item.Time,
                            IsSync = item.IsSync
                        };

                        _documentsRealmRepository.SaveDocument(process);
                    }

                }
                else
                {
                    var itemsToRetrieve = _documentsRealmRepository.RetrieveDocuments(ViewModel.Type)
                                                                   .FindAll(process => process.IsSync);

                    foreach (var process in itemsToRetrieve)
                    {
                        _documentsRealmRepository.DeleteDocument(process);
                    }
                }

                await ViewModel.LoadDocuments(false);
                MessagingCenter.Send<ApplicationBase>(ApplicationBase.Current, Tools.Messages.NeedSync);
            });

            // When online with any row not synced, a sync button is added and the elements are
            // refreshed. Otherwise any existing sync button is removed by its caption.
            MessagingCenter.Subscribe<ApplicationBase>(Application.Current, Tools.Messages.NeedSync, (processViewModel) =>
            {
                if (ApplicationBase.IsConstrainedNetworkReachable)
                {
                    if (ViewModel.ProcessCollection.Any(p => p.IsSync == false))
                    {
                        var documentsController = DocumentController.Instance;
                        
                        var iconName = Device.RuntimePlatform == Device.iOS ? "refresh.png" : "sync_white.png";
                        var button = new ToolbarItem
                        {
                            Text = WmsResources.SyncData,
                            IconImageSource = iconName
                        };

                        button.Clicked += (sender, args) =>
                        {
                            documentsController.SyncProcess(ViewModel.Type);
                        };

                        ViewModel.RefreshElementsCommand.Execute(null);

                        ToolbarItems.Add(button);
                        return;
                    }
                }

                var t = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SyncData));
                if (t != null)
                    ToolbarItems.Remove(t);
            });

            // Toggles one row's check. Types with CheckValid ask the server first and leave the
            // check unchanged on error. A ReRead answer sends ProcessSaved, which re-fetches the
            // row through reReadSingleProcess.
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.CheckPosition), async (processViewModel) =>
            {
                if (ViewModel.Type != processViewModel.Type) { return; }

                var isCheckedNewValue = !processViewModel.IsChecked;

                if (!processViewModel.AccessParams.CheckValid)
                {
                    processViewModel.IsChecked = isCheckedNewValue;
                    return;
                }

                var result = await WebRequestsService.MultiSelectProcessValid(processViewModel.Process, isCheckedNewValue);
                
                if (RequestHandler.HandleRequestResult(new RequestHandlingParameters { RequestResult = result }).HasError)
                    return;
                
                processViewModel.IsChecked = isCheckedNewValue;

                if (result.ReRead)
                {
                    MessagingCenter.Send(processViewModel, wrapMessageForProcessType(Tools.Messages.ProcessSaved));
                }
            });

            MessagingCenter.Subscribe<ProcessesViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ReReadCellar), (model) =>
            {
                reReadCellar();
            });

            MessagingCenter.Subscribe<ProcessesViewModel, WmsStandard.ViewModel.ProcessViewModel>
                (Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessesDirectionScroll),
                    (sender, process) =>
                    {
                        ProcessListView.ScrollTo(process, ScrollToPosition.End, false);
                    });

            // Same toggle as the multi-choice toolbar button, triggered by message and ignored
            // when the type has no multi-choice.
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.MultiSelectionModeState), (processesViewModel =>
            {
                var properties = ViewModel.ProcessProperties;
                var hasMultiSelect = properties?.AccessParams?.HasMultiChoice == true;

                if (!hasMultiSelect) { return; }

                var value = !ViewModel.ShowMultiChoiceButtons;
                ViewModel.ShowMultiChoiceButtons = value;
                foreach (var item in ViewModel.Elements)
                {
                    item.ShowMultiChoiceButton = value;
                }
                setMultiChoiceMenuButton();
                var label = value ? WmsResources.Enabled : WmsResources.Disabled;
                UserDialogs.Instance.Toast($"{label} {WmsResources.MultiSelectionMode}");
            }));

            // Select-all toggle: if any row is unchecked, all rows become checked; otherwise all
            // become unchecked. With rows [on, off, on] every row turns on; with [on, on] every
            // row turns off.
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.CheckAllPositions), (processViewModel) =>
            {
                if (ViewModel.Type != processViewModel.Type) { return; }

                var hasNotChecked = ViewModel.ProcessCollection.Any(i => !i.IsChecked);
                
                foreach (var item in ViewModel.ProcessCollection)
                {
                    item.IsChecked = hasNotChecked;
                }
            });
            
            MessagingCenter.Subscribe<ApplicationBase>(Application.Current, wrapMessageForProcessType(Tools.Messages.NewProcessAdded),
                (processesViewModel) =>
                {
                    // Shows the refresh hint button while the view model reports changes.
                    NeedRefreshButton.IsVisible = ViewModel.ProcessesHasChanges;
                });

            // Copies the labels so OpenNextPrintPage removes items from its own list, then opens
            // the first print page. An empty list does nothing.
            MessagingCenter.Subscribe<List<string>>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessPreviousPage),
                (printLabels) =>
                {
                    if (printLabels.Any())
                    {
                        var newList = new List<string>(printLabels);
                        Navigation.SmartPush(new LocalPrintPage(newList.First(), () =>
                        {
                            OpenNextPrintPage(newList);
                        }));
                    }
                });

            MessagingCenter.Subscribe<ProcessesViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ResetProcesses), (sender) =>
            {
                // A reset sets the load timer to MinValue, so the next load-more trigger only
                // restarts it.
                _lastDateTimeOnLoading = DateTime.MinValue;
            });

            // Navigation stays locked while the action sheet and the chosen action run. It then
            // unlocks after 500 ms, and the list refreshes when allowed.
            MessagingCenter.Subscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.MoreProcessOptions), async (sender) =>
            {
                Navigation.LockNavigation();
                await moreProcessOptionsHandler(sender);
                Navigation.UnLockNavigation(500);

                if (ViewModel.CanRefresh)
                {
                    ViewModel.RefreshElementsCommand.Execute(null);
                }
            });

            // Swaps in the clear icon once the search field holds text.
            MessagingCenter.Subscribe<ProcessesViewModel>(Application.Current, Tools.Messages.ChangeButton, (processViewModel) =>
            {
                if (_entrySearchText.InputView is AutoSelectionEntry entry && !string.IsNullOrEmpty(entry.Text))
                {
                    _entrySearchText.TrailingView = _clearButton;
                }
            });

            MessagingCenter.Subscribe<ProcessesViewModel>(Application.Current, Tools.Messages.ClearSearchEntry, (processViewModel) =>
            {
                ClearSearchEntry();
            });

            MessagingCenter.Subscribe<ProcessesViewModel>(Application.Current, Tools.Messages.UnfocusSearchBar, (processViewModel) =>
            {
                EntrySearchText.Unfocus();
            });

            // Scans for this page arrive under a name that includes the page Id, so only this
            // instance handles them.
            if (ViewModel.CanScanQr)
            {
                MessagingCenter.Subscribe<string>(Application.Current, "BarcodeScanedOnPage" + Id.ToString(), async scannedCode =>
                {
                    await ViewModel.HandleScanResult(scannedCode);
                });
            }

            // Wired-scanner keystrokes are gathered only when that setting is on.
            if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
            {
                subscribeExternalScanner();
            }
        }

        /// <summary>
        /// Removes the handlers this page registers, using Application.Current as subscriber like
        /// the subscriptions do, plus the keyboard listener subscribed on the page itself. The
        /// type-suffixed names depend on ViewModel.Type, so this must run with the same view model
        /// as the subscriptions.
        /// </summary>
        private void unSubscribeFromAllMessages()
        {
            MessagingCenter.Unsubscribe<ProcessesViewModel>(Application.Current, Tools.Messages.ChangeButton);
            MessagingCenter.Unsubscribe<ProcessesViewModel>(Application.Current, Tools.Messages.ClearSearchEntry);
            MessagingCenter.Unsubscribe<ProcessesViewModel>(Application.Current, Tools.Messages.UnfocusSearchBar);
            MessagingCenter.Unsubscribe<ProcessesViewModel, WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.LocateProcess));
            MessagingCenter.Unsubscribe<ApplicationBase>(Application.Current, Tools.Messages.OperationsInLocalDb);
            MessagingCenter.Unsubscribe<ApplicationBase>(Application.Current, Tools.Messages.NeedSync);
            MessagingCenter.Unsubscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.CheckPosition));
            MessagingCenter.Unsubscribe<ProcessesViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ReReadCellar));
            MessagingCenter.Unsubscribe<ProcessesViewModel, WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessesDirectionScroll));
            MessagingCenter.Unsubscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.MultiSelectionModeState));
            MessagingCenter.Unsubscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.CheckAllPositions));
            MessagingCenter.Unsubscribe<ApplicationBase>(Application.Current, wrapMessageForProcessType(Tools.Messages.NewProcessAdded));
            MessagingCenter.Unsubscribe<List<string>>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessPreviousPage));
            MessagingCenter.Unsubscribe<ProcessesViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ResetProcesses));
            MessagingCenter.Unsubscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.MoreProcessOptions));
            MessagingCenter.Unsubscribe<WmsStandard.ViewModel.ProcessViewModel>(Application.Current, wrapMessageForProcessType(Tools.Messages.ProcessSaved));
            MessagingCenter.Unsubscribe<string>(Application.Current, "BarcodeScanedOnPage" + Id.ToString());
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener);
        }

        /// <summary>
        /// Appends the process type to a message name: the part "Saved" with type "IN" gives
        /// "SavedIN". Senders must build names the same way to reach this page.
        /// </summary>
        private string wrapMessageForProcessType(string messagePart)
        {
            return messagePart + ViewModel.Type;
        }
    }
}

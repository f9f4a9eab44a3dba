/*
 * Code-behind for a list page that shows the positions of one document and process type, built on
 * ItemsPageXaml and driven by a ProcessPositionsTypeViewModel. The constructor wires the XAML
 * header and subscribes to MessagingCenter messages, most of them suffixed with the position type;
 * OnLoaded then loads positions, builds the row template and adds toolbar buttons. User actions
 * arrive as messages from row view models or as toolbar clicks, and end in WebRequestsService
 * calls, in Realm repository calls when offline mode applies, or in pushes of edit, filter, print
 * and attachment pages. Child pages report back through callbacks that set _pendingToReRead, which
 * OnAppearing consumes, or through messages that reread a single row. Scanned codes reach the view
 * model from the QR entry, a wired keyboard scanner, or per-page barcode messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.XForms.TextInputLayout;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using WmsStandard.Tools;
using WmsStandard.ViewModel;
using Plugin.Media.Abstractions;
using WmsStandard.Helpers;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Controls;
using Common.CoreStandard.Controls.Buttons;
using Common.CoreStandard.Helpers;
using Common.CoreStandard.Interfaces;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using Common.CoreStandard.Tools.RequestHandling;
using Common.CoreStandard.ViewModel;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Button = Xamarin.Forms.Button;
using Entry = Xamarin.Forms.Entry;
using Grid = Xamarin.Forms.Grid;
using ImageButton = Common.CoreStandard.Controls.ImageButton;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;
using Label = Xamarin.Forms.Label;
using ListView = Xamarin.Forms.ListView;
using StackLayout = Xamarin.Forms.StackLayout;
using TextChangedEventArgs = Xamarin.Forms.TextChangedEventArgs;
using MessagingCenter = Xamarin.Forms.MessagingCenter;
using Settings = WmsStandard.Helpers.Settings;

namespace WmsStandard.View
{
    public partial class ItemsPage : ItemsPageXaml, IHierarchyPage
    {
        /// <summary>
        /// Shared repository instance for locally stored items. It is used for reads, saves and
        /// deletes whenever offline mode is involved.
        /// </summary>
        private readonly WmsStandard.Repository.ItemRealmRepository _itemRealmRepository =
                WmsStandard.Repository.ItemRealmRepository.Instance;

        /// <summary>
        /// Time of the last load of older rows. DateTime.MinValue marks a reset. onItemsAppearing
        /// and the UWP ScrolledToBottom handler compare against it to throttle paging and
        /// scroll-direction updates.
        /// </summary>
        private DateTime _lastDateTimeOnLoading = DateTime.MinValue;

        /// <summary>
        /// Lets only one photo capture and upload run at a time in the AddPhoto row action.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set by the callbacks of the filter, add and multi-edit pages. When it is true,
        /// OnAppearing reloads the positions and the cellar and then clears it.
        /// </summary>
        private bool _pendingToReRead;
        /// <summary>
        /// Index of the row that appeared last. The next appearing row is compared with it to
        /// choose the direction of the scroll button.
        /// </summary>
        private int _previousProcessIndex;

        /// <summary>
        /// Created in the constructor from this page's Navigation, level and position type.
        /// UnsubscribeFromMessages uses it to detach the parent reread events.
        /// </summary>
        public HierarchyNavigation HierarchyNavigation { get; set; }

        /// <summary>
        /// Header controls found by name inside the list header. The trailing view of
        /// _entrySearchText is swapped between _searchButton and _clearButton as the search text
        /// becomes empty or non-empty.
        /// </summary>
        private SfTextInputLayout _entrySearchText;
        private ExtendedEntry _inputedQrText;
        private ImageButton _searchButton;
        private ImageButton _clearButton;

        /// <summary>
        /// Buffer for characters from the wired keyboard scanner, collected until a newline
        /// arrives.
        /// </summary>
        private string _scannedQr { get; set; }

        /// <summary>
        /// Debounce source for the QR entry. Each fast text change swaps in a new source and
        /// cancels the old one, so only the most recent pending 2.5 s delay can complete.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Time of the previous QR entry text change. It is used to tell per-key typing apart from
        /// scanner bursts.
        /// </summary>
        private DateTime _lastScanTextChanged = DateTime.Now;

        public ItemsPage(ProcessPositionsTypeViewModel processPositionsViewModel) : base(processPositionsViewModel)
        {
            InitializeComponent();

            // The header must be a View that contains SearchInputLayout, because the trailing view
            // is set on _entrySearchText further down. Its controls are bound to ViewModel and
            // looked up by name.
            if (ItemsListView?.Header is Xamarin.Forms.View content)
            {
                content.BindingContext = ViewModel;

                var listViewHeader = content.FindByName<Grid>("ItemHeaderList");
                _entrySearchText = content.FindByName<SfTextInputLayout>("SearchInputLayout");
                _inputedQrText = content.FindByName<ExtendedEntry>("InputedQrText");
                // When both the search layout and the QR entry are hidden, the whole header grid
                // is hidden too.
                if (!_entrySearchText.IsVisible && !_inputedQrText.IsVisible)
                {
                    listViewHeader.IsVisible = false;
                }
            }

            // The scroll target starts at the top. onItemsAppearing later switches it between
            // Start and Finish.
            ViewModel.ScrollTo = Settings.DirectionScroll.Start;

            ButtonItemsScroll.IsVisible = false;
            // Removes earlier registrations before adding new ones. A removal only takes effect
            // when its sender type and message name equal those used in subscribeAllMessages.
            unSubscribeFromAllMessages();
            subscribeAllMessages();

            // Navigation is passed as a lambda, so the helper reads the page's Navigation each
            // time it needs it rather than once here.
            HierarchyNavigation = new HierarchyNavigation(() => Navigation, ViewModel.Level, ViewModel.PositionType);
            HierarchyNavigation.SubscribeToNavigationEvents(processPositionsViewModel.ProcessViewModel);
            HierarchyNavigation.SubscribeParentToRereadEvents(ViewModel);

            // The search icon button runs the view model's search command and is the default
            // trailing view of the search field.
            _searchButton = new ImageButton
            {
                Image = "search_grey.png",
                BackgroundColor = Color.Transparent,
                Command = ViewModel.SearchButtonPressed
            };
            _entrySearchText.TrailingView = _searchButton;

            // Kept for the ChangeButton message, which shows it in place of the search icon once
            // the search text is non-empty.
            _clearButton = new ImageButton()
            {
                Image = "ic_action_cancel.png",
                BackgroundColor = Color.Transparent,
                Command = ViewModel.ClearButtonPressed
            };
        }

        /// <summary>
        /// async void override, so an exception goes to the synchronization context and not to a
        /// caller. The method waits 100 ms and loads the positions; only after that does it build
        /// the row template and toolbar, so both read ItemProperties as they stand after the load.
        /// </summary>
        protected override async void OnLoaded()
        {
            base.OnLoaded();
            await Task.Delay(100);
            await ViewModel.LoadDocumentPositions();
            PageTuner pageTuner = new PageTuner();
            ProcessItemProperties properties = ViewModel.ItemProperties;

            // The row template is generated from the description format and the largest column and
            // row indices found in the item properties.
            ItemsListView.ItemTemplate = pageTuner.TuneDataTemplate(PageListType.Items, properties.DescriptionFormatType,
                properties.MaxColumnIndex, properties.MaxRowIndex);

            addButtons();

            // Asks the NeedSync handler to show or hide the sync toolbar button for the rows just
            // loaded.
            MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.NeedSync);

            // The steps below run only on UWP: focusing the QR entry and paging when the list is
            // scrolled to the bottom.
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            _inputedQrText?.Focus();

            // Older elements are loaded only when ItemsSource is a list, more than 3 s have passed
            // since the last load, more data exists and the view model is not busy. Example: after
            // a load at t=0 s, a bottom hit at t=2 s is ignored and one at t=4 s loads. BatchBegin
            // and BatchCommit group the layout updates caused by the load.
            ItemsListView.ScrolledToBottom += () =>
            {
                if (!(ItemsListView.ItemsSource is IList list) ||
                    !((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3) ||
                    !ViewModel.HasMoreData || ViewModel.IsBusy)
                {
                    return;
                }

                _lastDateTimeOnLoading = DateTime.Now;
                BatchBegin();
                ViewModel.LoadPreviousElementsCommand.Execute(null);
                BatchCommit();
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The soft keyboard resizes the page while it is shown. OnDisappearing sets the mode
            // back to Pan.
            ApplicationBase.Current.On<Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            // A child page changed data. MinValue clears the paging throttle, and the positions
            // and cellar are reread. LoadDocumentPositions is started without await, and
            // reReadCellar runs right after it starts.
            if (_pendingToReRead)
            {
                _lastDateTimeOnLoading = DateTime.MinValue;
                ViewModel.LoadDocumentPositions();
                reReadCellar();
                _pendingToReRead = false;
            }

            // Registers this page with the wired scanner provider so that scans are routed to it.
            // When DependencyService returns null, the lookup is retried up to three more times,
            // with no delay between tries.
            if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
            {
                var provider = Xamarin.Forms.DependencyService.Get<IWiredScannerProvider>();
                if (provider == null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        provider = Xamarin.Forms.DependencyService.Get<IWiredScannerProvider>();
                        if (provider != null)
                        {
                            break;
                        }
                    }
                }

                provider?.SetPageId(Id);
            }

            // Because of this early return, both the Bluetooth scanner registration and the
            // ProviderToScanningPage call below happen only on Android.
            if (Device.RuntimePlatform != Device.Android) return;
            if (Common.CoreStandard.Helpers.Settings.ConnectToScanner)
            {
                var provider = Xamarin.Forms.DependencyService.Get<IBluetoothScannerProvider>();
                if (provider == null)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        provider = Xamarin.Forms.DependencyService.Get<IBluetoothScannerProvider>();
                        if (provider != null)
                        {
                            break;
                        }
                    }
                }

                provider?.SetPageId(Id);
            }

            // The camera-scanning provider also receives this page's id. That id matches the
            // "BarcodeScanedOnPage" + Id message subscribed when CanScanQr is true.
            ProviderToScanningPage.SetPageId(Id);
        }

        /// <summary>
        /// Replaces one row with fresh data after an edit or save. If the row has no Id or no
        /// DocumentId, the whole list is reset instead.
        /// </summary>
        private async Task reReadSingleItem(ItemViewModel itemViewModel)
        {
            if (string.IsNullOrWhiteSpace(itemViewModel.Id) || string.IsNullOrWhiteSpace(itemViewModel.DocumentId))
            {
                ViewModel.ResetItemsCommand.Execute(null);
                return;
            }
            // The request is scoped to this document, item and position type, plus the page's
            // parent item, filter and keys.
            var request = new ProcessItemRetrieveParams
            {
                DocumentId = ViewModel.DocumentId,
                ItemId = itemViewModel.Id,
                ParentItemId = ViewModel.ParentItemId,
                ProcessPositionTypeCode = itemViewModel.Type,
                ProcessTypeCode = ViewModel.ProcessType,
                AdditionalFilter = ViewModel.AdditionalFilter,
                AdditionalKeys = ViewModel.AdditionalKeys
            };

            var result = new List<Item>();
            var positionsRequest = new ProcessItemCollectionRequestResult();

            // Online, the rows come from the server under a loading indicator, and a null result
            // is replaced by an empty one. Offline with offline mode on, they are all local items
            // of the document and type. With neither, result stays an empty list and the row is
            // removed below.
            if (ApplicationBase.IsConstrainedNetworkReachable)
            {
                positionsRequest = await WebRequestsService.GetDocumentPositions(request)
                    .ExecuteWithLoading();
                positionsRequest ??= new ProcessItemCollectionRequestResult();

                result = positionsRequest.ProcessPositionsList;
            }
            else if (Settings.AutomaticallyOfflineMode)
            {
                result =
                    _itemRealmRepository.RetrieveItems(request.DocumentId, request.ProcessPositionTypeCode);
            }

            // No rows back means the item is gone for this query, so its row is dropped.
            if (!result.Any())
            {
                ViewModel.ItemCollection.Remove(itemViewModel);
                return;
            }

            // The process page is told to refresh, since one of its rows changed.
            MessagingCenter.Send(ViewModel.ProcessViewModel, Tools.Messages.NeedRefreshProcess + ViewModel.ProcessType);

            // Server rows are matched by Id and DocumentId. Local rows are matched by QrCode and
            // DocumentId, because OperationsInLocalDb stores a row's Id in QrCode.
            Item updatedItem = ApplicationBase.IsConstrainedNetworkReachable
                ? result.FirstOrDefault(i =>
                    i.Id.CompareEx(itemViewModel.Id) && i.DocumentId.CompareEx(itemViewModel.DocumentId))
                : result.FirstOrDefault(p =>
                    p.QrCode.CompareEx(itemViewModel.QrCode) && p.DocumentId.CompareEx(itemViewModel.DocumentId));

            if (updatedItem == null)
            {
                ViewModel.ItemCollection.Remove(itemViewModel);
                return;
            }

            var accessParams = ViewModel.ItemProperties.AccessParams;
            updatedItem.ProcessType = ViewModel.ProcessType;
            updatedItem.AdditionalKeys = ViewModel.AdditionalKeys;
            // A new view model replaces the old one, carrying over IsChecked and Title.
            // ContentFields keys are the upper-cased alias, or the upper-cased code when the alias
            // is empty; two fields with the same key make ToDictionary throw. IsReadOnly is true
            // when the item says so, or when edit, delete and attachment rights are all absent.
            // Example: CanEdit false, CanDelete false, CanAddAttachment true gives false.
            ItemViewModel updatedItemViewModel = new ItemViewModel(updatedItem)
            {
                AccessParams = ViewModel.ItemProperties.AccessParams,
                ContentFields = ViewModel.ItemProperties.Fields.ToDictionary(
                    f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(), f => f),
                Methods = ViewModel.ItemProperties.Methods,
                IsReadOnly = updatedItem.IsReadOnly || !accessParams.CanEdit && !accessParams.CanDelete &&
                             !accessParams.CanAddAttachment,
                ShowMultiChoiceButton = ViewModel.ShowMultiChoiceButtons,
                IsChecked = itemViewModel.IsChecked,
                Title = itemViewModel.Title,
                Level = ViewModel.Level,
                ParentItemId = ViewModel.ParentItemId
            };

            // Per-item field definitions returned by the server, keyed by item id, override the
            // shared definitions stored under the same upper-cased key.
            if (ApplicationBase.IsConstrainedNetworkReachable &&
                positionsRequest.ProcessItemsProperties != null &&
                positionsRequest.ProcessItemsProperties.TryGetValue(updatedItemViewModel.Id, out var results))
            {
                foreach (var field in results)
                {
                    var key = string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper();
                    updatedItemViewModel.ContentFields[key] = field;
                }
            }


            // The old view model may have been removed while the request ran. In that case nothing
            // is replaced.
            var index = ViewModel.ItemCollection.IndexOf(itemViewModel);
            if (index < 0)
            {
                return;
            }

            ViewModel.ItemCollection[index] = updatedItemViewModel;
            // MinValue makes onItemsAppearing restart its throttle timer at the next row that
            // appears.
            _lastDateTimeOnLoading = DateTime.MinValue;
        }

        /// <summary>
        /// Walks a print queue. It drops the label just handled; if none remain it pops the page,
        /// otherwise it pushes a print page for the next label whose callback calls this again.
        /// Example: [A, B] after A becomes [B] and B is pushed; after B it becomes [] and the page
        /// pops.
        /// </summary>
        private void OpenNextPrintPage(List<string> labels)
        {
            labels.RemoveAt(0);
            if (!labels.Any())
            {
                Navigation.SmartPop(true);
                return;
            }

            Navigation.SmartPush(
                new LocalPrintPage(labels.First(), () => { OpenNextPrintPage(labels); }), true);
        }

        /// <summary>
        /// Push notification payloads for this page go to the shared helper together with this view
        /// model.
        /// </summary>
        protected override void OnIncomingPayload(NotificationPayload payload)
        {
            NotificationPayloadWork.OnIncomingProcessPositionsPayloadExec(payload, ViewModel);
        }

        /// <summary>
        /// Restores Pan input mode and clears the selection mark on every row, such as a mark set
        /// by LocateItem.
        /// </summary>
        protected override void OnDisappearing()
        {
            ApplicationBase.Current.On<Android>()
                .UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);

            foreach (var item in ViewModel.ItemCollection)
            {
                item.IsSelected = false;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Detaches the hierarchy reread events before the base class removes its own
        /// subscriptions.
        /// </summary>
        public override void UnsubscribeFromMessages()
        {
            HierarchyNavigation?.UnubscribeParentToRereadEvents(this);
            base.UnsubscribeFromMessages();
        }

        /// <summary>
        /// Runs the per-row action sheet. A Busy row returns at once, so a second tap while the
        /// sheet or a request is open does nothing. Menu keys are the shown texts. The chosen text
        /// is compared with resource strings for the built-in actions, and any other text is looked
        /// up as a server method by name.
        /// </summary>
        private async Task moreItemOptionsHandler(ItemViewModel itemViewModel)
        {
            if (itemViewModel.IsBusy)
            {
                return;
            }

            using (new Busy(itemViewModel))
            {
                string keyValue = itemViewModel.KeyValue;
                var menuActions = itemViewModel.MenuActions;
                var properties = ViewModel.ItemProperties;
                if (menuActions.Any())
                {
                    var actionResult = await UserDialogs.Instance.ActionSheetAsync(WmsResources.ChooseAction,
                        WmsResources.Cancel, null, null, menuActions.Keys.ToArray());

                    // Dismissing the sheet returns null or empty, which is handled like Cancel.
                    if (actionResult.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(actionResult))
                    {
                        return;
                    }

                    // Pages of the child level listen on OpenChildItems plus their level, so a row
                    // at level N addresses level N+1.
                    if (actionResult.CompareEx(WmsResources.OpenChildren))
                    {
                        Navigation.UnLockNavigation(0);
                        string sendMessagePrefix = "OpenChildItems" + (itemViewModel.Level + 1);
                        MessagingCenter.Send(itemViewModel, sendMessagePrefix);
                    }

                    if (actionResult.CompareEx(WmsResources.Edit))
                    {
                        Navigation.UnLockNavigation(0);
                        editItem(itemViewModel);
                    }
                    else if (actionResult.CompareEx(WmsResources.Delete))
                    {
                        // Delete asks for confirmation first. The row is removed and the cellar
                        // recalculated only after a delete reports success.
                        bool decision =
                            await DisplayAlert(WmsResources.DeleteQuestion, null, WmsResources.Yes, WmsResources.No);
                        if (!decision)
                        {
                            return;
                        }

                        var item = new Item
                        {
                            Type = itemViewModel.Type,
                            ProcessType = ViewModel.ProcessType,
                            Id = itemViewModel.Id,
                            ParentItemId = itemViewModel.ParentItemId,
                            Title = itemViewModel.Title,
                            DocumentId = itemViewModel.DocumentId,
                            QrCode = itemViewModel.QrCode,
                            AutoCompleteContent = itemViewModel.AutoCompleteContent,
                            Content = itemViewModel.Content,
                            AdditionalKeys = itemViewModel.AdditionalKeys
                        };


                        if (ApplicationBase.IsConstrainedNetworkReachable)
                        {
                            // Online with offline mode on, a local copy with the same QrCode is
                            // deleted from Realm. With offline mode off, the local lookup is
                            // skipped and the server delete is used.
                            var items = Settings.AutomaticallyOfflineMode == false
                                ? new List<Item>()
                                : _itemRealmRepository.RetrieveItems(itemViewModel.DocumentId,
                                    itemViewModel.Type).Where(i => item.QrCode.CompareEx(i.QrCode));

                            if (items.Any())
                            {
                                bool success = _itemRealmRepository.DeleteItem(item);
                                if (success)
                                {
                                    ViewModel.ItemCollection.Remove(itemViewModel);
                                    reReadCellar();
                                }
                            }
                            else
                            {
                                // RequestHandler shows errors and waits for the message to be
                                // closed. A null or failed result adds a toast and keeps the row.
                                var request = await WebRequestsService.DeleteDocumentPosition(item);
                                var requestResult =
                                    RequestHandler.HandleRequestResult(new RequestHandlingParameters
                                    {
                                        RequestResult = request,
                                        IsAwaitingClosureOnErrorMessage = true
                                    });

                                if (requestResult.IsNull)
                                {
                                    UserDialogs.Instance.Toast(WmsResources.RequestResultIsNull);
                                    return;
                                }

                                if (requestResult.HasError)
                                {
                                    UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
                                    return;
                                }

                                ViewModel.ItemCollection.Remove(itemViewModel);
                                reReadCellar();
                            }

                            // The process page refresh is sent on both online paths.
                            MessagingCenter.Send(ViewModel.ProcessViewModel,
                                Tools.Messages.NeedRefreshProcess + ViewModel.ProcessType);
                        }
                        else if (Settings.AutomaticallyOfflineMode)
                        {
                            // With no network and offline mode on, the item is deleted from Realm.
                            bool success = _itemRealmRepository.DeleteItem(item);

                            if (success)
                            {
                                ViewModel.ItemCollection.Remove(itemViewModel);
                                reReadCellar();
                            }
                        }
                    }
                    else if (actionResult.CompareEx(WmsResources.ViewAttachments))
                    {
                        openAttachment(itemViewModel);
                    }
                    else if (actionResult.CompareEx(WmsResources.AddPhoto))
                    {
                        // The semaphore stops a second AddPhoto from opening the camera while one
                        // is running. Returning on a null photo still releases it through finally,
                        // and any exception from capture or upload is swallowed.
                        await _semaphoreSlim.WaitAsync().ConfigureAwait(true);
                        try
                        {
                            var mediaFile = await CameraService.TakePhotoAsync(
                                new StoreCameraMediaOptions
                                {
                                    PhotoSize = Settings.PhotoSize,
                                    CompressionQuality = 90,
                                });

                            if (mediaFile == null) return;

                            // The photo path is uploaded as an attachment of the row, identified
                            // by the source code and the row's key value.
                            var requestResult = await OriginalRepository.ProcessPositionAddAttachment(
                                itemViewModel.Item,
                                properties.SourceCode,
                                itemViewModel.KeyValue, mediaFile.Path, string.Empty);

                            if (requestResult.Success)
                            {
                                UserDialogs.Instance.Toast(WmsResources.PhotoUploaded);
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                        finally
                        {
                            _semaphoreSlim.Release();
                        }
                    }
                    else if (actionResult.CompareEx(WmsResources.AttachAttachment))
                    {
                        // Storage permission must be granted before a file can be picked. An empty
                        // path shows a warning and uploads nothing.
                        if (!await PermissionsHelper.CheckAndSetPermission(Permission.Storage)) return;
                        var fileProvider = Xamarin.Forms.DependencyService.Get<IFilePathProvider>();
                        string filePath = await fileProvider.PickFileAsync();

                        if (string.IsNullOrEmpty(filePath))
                        {
                            await DisplayAlert(string.Empty, WmsResources.CantAttachFile, WmsResources.Ok);
                            return;
                        }

                        var requestResult = await OriginalRepository.ProcessPositionAddAttachment(
                            itemViewModel.Item, properties.SourceCode, itemViewModel.KeyValue, filePath,
                            string.Empty);


                        if (requestResult.Success)
                        {
                            UserDialogs.Instance.Toast(WmsResources.AttachmentUploaded);
                        }
                    }
                    else if (actionResult.CompareEx(WmsResources.RecognizeImage))
                    {
                        // OCR always uses a large photo, whatever the PhotoSize setting, and
                        // uploads it against the process id and item id. A toast confirms only on
                        // success.
                        var mediaFile = await CameraService.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Large,
                            CompressionQuality = 90,
                        });

                        if (mediaFile == null) return;

                        string imagePath = mediaFile.Path;

                        bool result =
                            await AttachmentHelper.UploadForOcrRecognizeText(ViewModel.ProcessViewModel.Id,
                                itemViewModel.Id, imagePath);

                        if (!result)
                        {
                            return;
                        }

                        UserDialogs.Instance.Toast(WmsResources.PhotoWasRecognized);
                    }
                    else
                    {
                        // Server methods are matched by display name and must not be multi-choice
                        // methods. A missing method or an empty code ends the action.
                        var actionMethod =
                            properties?.Methods?.FirstOrDefault(m =>
                                m.Name.CompareEx(actionResult) && !m.AvailableInMultiChoice);

                        if (string.IsNullOrWhiteSpace(actionMethod?.Code))
                        {
                            return;
                        }

                        // Snapshot of the row, sent to the server as the target of the method.
                        var item = new Item
                        {
                            Id = itemViewModel.Id,
                            ParentItemId = itemViewModel.ParentItemId,
                            DocumentId = itemViewModel.DocumentId,
                            QrCode = itemViewModel.QrCode,
                            Type = itemViewModel.Type,
                            Title = itemViewModel.Title,
                            ProcessType = ViewModel.ProcessType,
                            Content = itemViewModel.Content,
                            AutoCompleteContent = itemViewModel.AutoCompleteContent,
                            AdditionalKeys = itemViewModel.AdditionalKeys
                        };

                        // With NeedConfirmation the server is asked first. Only a successful
                        // answer shows a yes/no prompt, using the server's message or else the
                        // RunMethod text. An unsuccessful check skips the prompt and the method
                        // still runs.
                        if (actionMethod.NeedConfirmation)
                        {
                            var methodConfirmationResult =
                                await WebRequestsService.CheckItemMethodConfirmation(item, actionMethod.Code);

                            if (methodConfirmationResult.Success)
                            {
                                string confirmationMessage =
                                    string.Format(WmsResources.RunMethod, actionMethod.Name);
                                if (!string.IsNullOrEmpty(methodConfirmationResult.SuccessMessage))
                                {
                                    confirmationMessage = methodConfirmationResult.SuccessMessage;
                                }

                                bool decision = await DisplayAlert(confirmationMessage,
                                    null, WmsResources.Yes, WmsResources.No);
                                if (!decision)
                                {
                                    return;
                                }
                            }
                        }

                        ItemMethodRequestResult methodResult;

                        // BlockScreen wraps the call in a loading overlay; otherwise it runs
                        // without one. The print address setting is passed with the call in both
                        // cases.
                        if (actionMethod.BlockScreen)
                        {
                            methodResult = await WebRequestsService.CallItemMethod(item,
                                    actionMethod.Code,
                                    Settings.PrintAddress)
                                .ExecuteWithLoading(Common.CoreStandard.Properties.Resources.Execution);
                        }
                        else
                        {
                            methodResult = await WebRequestsService.CallItemMethod(item,
                                actionMethod.Code,
                                Settings.PrintAddress);
                        }

                        handleMethodResult(methodResult, itemViewModel);
                    }
                }
                else
                {
                    // Rows with no menu entries get a NoActions alert.
                    await UserDialogs.Instance.AlertAsync(WmsResources.NoActions);
                }
            }
        }

        /// <summary>
        /// The toolbar is built in this order after loading: refresh (UWP only), add, multi-choice
        /// toggle, selection menu when multi-choice is already on, and filter when filter fields
        /// exist.
        /// </summary>
        private void addButtons()
        {
            tryAddRefreshButton();
            tryAddPositionAdditionButton();
            tryAddMultiChoiceButton();
            setMultiChoiceMenuButton();

            if (ViewModel.ItemProperties?.FilterFields?.Count > 0)
            {
                tryAddFilterList();
            }
        }

        private void tryAddFilterList()
        {
            // UWP and the other platforms use different icon files.
            var FilterButton = new ToolbarItem
            {
                Text = WmsResources.Filter,
                Icon = Device.RuntimePlatform == Device.UWP ? "filter_list.png" : "filter_list_white.png"
            };

            // Opens the filter page under Busy, so double taps are ignored. The page's callback
            // sets _pendingToReRead, so the list reloads when this page appears again.
            FilterButton.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    Navigation.SmartPush(new FilterPage(
                        new FilterViewModel(ViewModel.ItemProperties.FilterFields, ViewModel.AdditionalFilter, null,
                            new Item
                            {
                                Type = ViewModel.PositionType,
                                ProcessType = ViewModel.ProcessType
                            }),
                        () => { _pendingToReRead = true; }, ViewModel), true);
                }
            };

            ToolbarItems.Add(FilterButton);
        }

        private void tryAddRefreshButton()
        {
            // The manual refresh button exists only on UWP.
            if (Device.RuntimePlatform != Device.UWP)
            {
                return;
            }

            var refreshButton = new ToolbarItem
            {
                Text = WmsResources.Refresh,
                IconImageSource = "refresh_white.png"
            };

            refreshButton.Clicked += (sender, args) => { ViewModel.ResetItemsCommand.Execute(null); };

            ToolbarItems.Add(refreshButton);
        }

        private void tryAddPositionAdditionButton()
        {
            var accessProperties = ViewModel.ItemProperties;

            // The button is hidden when add rights are explicitly false or the process is
            // read-only. Null properties or null AccessParams make the comparison false, so the
            // button is shown.
            if (accessProperties?.AccessParams?.CanAdd == false || ViewModel.ProcessViewModel.IsReadOnly)
            {
                return;
            }

            var addPosition = new ToolbarItem
            {
                Text = WmsResources.AddPosition,
                IconImageSource = "plus.png"
            };

            addPosition.Clicked += (sender, args) =>
            {
                if (ViewModel.IsBusy)
                {
                    return;
                }

                using (new Busy(ViewModel))
                {
                    // Template for a new position: Id "0" with this page's document, keys, type
                    // and parent. The edit page opens in Add mode with the shared field
                    // definitions, keyed like the ContentFields in reReadSingleItem.
                    var item = new Item
                    {
                        Id = "0",
                        DocumentId = ViewModel.DocumentId,
                        AdditionalKeys = ViewModel.AdditionalKeys,
                        Type = ViewModel.PositionType,
                        Title = ViewModel.Title,
                        ParentItemId = ViewModel.ParentItemId,
                        ParentItemType = ViewModel.ParentItemType,
                        Description = String.Empty,
                        DescriptionInGrid = new List<FieldDescriptionInGrid>(),
                        ProcessType = ViewModel.ProcessType,
                    };

                    ItemViewModel itemViewModel = new ItemViewModel(item, Settings.EditMode.Add)
                    {
                        Level = ViewModel.Level
                    };

                    ProcessItemProperties properties = ViewModel.ItemProperties;

                    if (properties != null)
                    {
                        itemViewModel.AccessParams = properties.AccessParams;

                        itemViewModel.ContentFields = properties.Fields.ToDictionary(
                            f => string.IsNullOrEmpty(f.FieldsAlias) ? f.Code.ToUpper() : f.FieldsAlias.ToUpper(),
                            f => f
                        );
                    }

                    // On return, the list is reread in OnAppearing and the process page is
                    // refreshed.
                    Navigation.SmartPush(
                        new ItemEditPage(itemViewModel,
                            () =>
                            {
                                _pendingToReRead = true;
                                MessagingCenter.Send(ViewModel.ProcessViewModel, Tools.Messages.NeedRefreshProcess + ViewModel.ProcessType);
                            }), true);
                }
            };
            ToolbarItems.Add(addPosition);
        }

        private void tryAddMultiChoiceButton()
        {
            var properties = ViewModel.ItemProperties;

            // The toggle exists only when HasMultiChoice is true; null counts as false.
            if (properties?.AccessParams?.HasMultiChoice != true)
            {
                return;
            }

            var addPosition = new ToolbarItem
            {
                Text = WmsResources.MultiChoice,
                IconImageSource = "multi_choice.png"
            };

            addPosition.Clicked += (sender, args) =>
            {
                // Flips the checkbox display, updates the selection menu button and shows the new
                // state in a toast.
                bool newShowValue = !ViewModel.ShowMultiChoiceButtons;
                ViewModel.ShowMultiChoiceButtons = newShowValue;

                setMultiChoiceMenuButton();

                string result = newShowValue ? WmsResources.Enabled : WmsResources.Disabled;
                UserDialogs.Instance.Toast(result + " " + WmsResources.MultiSelectionMode);
            };
            ToolbarItems.Add(addPosition);
        }

        /// <summary>
        /// Adds the SelectionMenu button when checkboxes are shown and multi-choice actions exist.
        /// Otherwise it removes the first toolbar item whose text matches.
        /// </summary>
        private void setMultiChoiceMenuButton()
        {
            if (ViewModel.ShowMultiChoiceButtons && ViewModel.MultipleChoiceMenuActions.Any())
            {
                var menuButton = new ToolbarItem
                {
                    Text = WmsResources.SelectionMenu,
                    IconImageSource = "more.png"
                };

                menuButton.Clicked += (sender, args) =>
                {
                    // Navigation is locked while the menu runs, and multiChoiceMenuButtonClicked
                    // unlocks it with various delays.
                    Navigation.LockNavigation();
                    multiChoiceMenuButtonClicked();
                };
                ToolbarItems.Add(menuButton);

                return;
            }

            var selectionMenu =
                ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SelectionMenu));
            if (selectionMenu != null)
            {
                ToolbarItems.Remove(selectionMenu);
            }
        }

        /// <summary>
        /// Runs a method for the checked rows. checkedViewModels is a lazy query over
        /// ItemCollection; ToList turns it into Item snapshots taken at this point.
        /// </summary>
        private async void multiChoiceMenuButtonClicked()
        {
            var checkedViewModels = ViewModel.ItemCollection.Where(i => i.IsChecked);
            var items = checkedViewModels.Select(checkedItemViewModel => new Item
            {
                Id = checkedItemViewModel.Id,
                DocumentId = checkedItemViewModel.DocumentId,
                Type = checkedItemViewModel.Type,
                ProcessType = ViewModel.ProcessType,
                Title = checkedItemViewModel.Title,
                ParentItemId = checkedItemViewModel.ParentItemId,
                TimeStamp = checkedItemViewModel.Time,
                Content = checkedItemViewModel.Content,
                AutoCompleteContent = checkedItemViewModel.AutoCompleteContent,
                NeedSaveConfirmation = checkedItemViewModel.NeedSaveConfirmation
            }).ToList();

            string[] displayedActions = ViewModel.MultipleChoiceMenuActions.Keys.ToArray();

            // With CheckMultiMethodAccess, the server is asked which menu keys apply to the items,
            // and the other keys are hidden. A failed request yields an empty list, so every entry
            // is hidden and NoActions is shown.
            if (ViewModel.ItemProperties?.AccessParams?.CheckMultiMethodAccess == true)
            {
                var availableMethods = await getAvailableMethods(items, displayedActions);

                if (availableMethods != null)
                {
                    displayedActions = displayedActions.Where(key => availableMethods.Contains(key)).ToArray();
                }
            }

            string actionResult = string.Empty;

            if (displayedActions.Any())
            {
                actionResult = (await UserDialogs.Instance.ActionSheetAsync(WmsResources.ChooseAction,
                    WmsResources.Cancel, null, null, displayedActions));
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(WmsResources.NoActions);
            }

            // Cancel, dismissal and the no-actions case all leave actionResult empty or equal to
            // Cancel, so navigation is unlocked and the method returns.
            if (actionResult.CompareEx(WmsResources.Cancel) || string.IsNullOrWhiteSpace(actionResult))
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // The menu maps display text to a method code. The method is then found by that code
            // among the multi-choice methods.
            ViewModel.MultipleChoiceMenuActions.TryGetValue(actionResult, out string code);

            if (string.IsNullOrWhiteSpace(code))
            {
                return;
            }

            var actionMethod =
                ViewModel.ItemProperties?.Methods?.FirstOrDefault(m => m.Code.CompareEx(code) && m.AvailableInMultiChoice);

            if (actionMethod == null)
            {
                Navigation.UnLockNavigation(150);
                return;
            }

            // Multi-editing methods open an edit page over the items, while the others call the
            // server directly. Both branches ask whether to run on all rows when nothing is
            // checked, and if the user agrees they take every row.
            if (actionMethod.AvailableInMultiEditing)
            {
                if (items.Count == 0)
                {
                    bool decisionAboutAllRows = await DisplayAlert(WmsResources.RunMethodForAllRows, null,
                        WmsResources.Yes, WmsResources.No);
                    if (!decisionAboutAllRows)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }

                    checkedViewModels = ViewModel.ItemCollection;

                    items = checkedViewModels.Select(checkedItemViewModel => new Item
                    {
                        Id = checkedItemViewModel.Id,
                        DocumentId = checkedItemViewModel.DocumentId,
                        Type = checkedItemViewModel.Type,
                        ProcessType = ViewModel.ProcessType,
                        Title = checkedItemViewModel.Title,
                        ParentItemId = checkedItemViewModel.ParentItemId,
                        TimeStamp = checkedItemViewModel.Time,
                        Content = checkedItemViewModel.Content,
                        AutoCompleteContent = checkedItemViewModel.AutoCompleteContent
                    }).ToList();
                }

                // Navigation is unlocked here, before the confirmation and the page push. The
                // direct-call branch unlocks only at the end.
                Navigation.UnLockNavigation();

                if (actionMethod.NeedConfirmation)
                {
                    bool decision = await checkItemMultyMethodConfirmation(items, actionMethod.Code,
                        actionMethod.Name);
                    if (!decision)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }
                }

                callMultiEditPage(items, actionMethod);
            }
            else
            {
                if (items.Count == 0)
                {
                    bool decisionAboutAllRows = await DisplayAlert(WmsResources.RunMethodForAllRows, null,
                        WmsResources.Yes, WmsResources.No);
                    if (!decisionAboutAllRows)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }

                    checkedViewModels = ViewModel.ItemCollection;

                    items = checkedViewModels.Select(checkedItemViewModel => new Item
                    {
                        Id = checkedItemViewModel.Id,
                        DocumentId = checkedItemViewModel.DocumentId,
                        Type = checkedItemViewModel.Type,
                        ProcessType = ViewModel.ProcessType,
                        Title = checkedItemViewModel.Title,
                        ParentItemId = checkedItemViewModel.ParentItemId,
                        TimeStamp = checkedItemViewModel.Time,
                        Content = checkedItemViewModel.Content,
                        AutoCompleteContent = checkedItemViewModel.AutoCompleteContent
                    }).ToList();
                }

                if (actionMethod.NeedConfirmation)
                {
                    bool decision = await checkItemMultyMethodConfirmation(items, actionMethod.Code,
                        actionMethod.Name);
                    if (!decision)
                    {
                        Navigation.UnLockNavigation(150);
                        return;
                    }
                }

                ItemMethodRequestResult methodResult;

                if (actionMethod.BlockScreen)
                {
                    methodResult = await WebRequestsService.CallMultipleItemMethod(items, code,
                            Settings.PrintAddress)
                        .ExecuteWithLoading(Common.CoreStandard.Properties.Resources.Execution);
                }
                else
                {
                    methodResult = await WebRequestsService.CallMultipleItemMethod(items, code,
                        Settings.PrintAddress);
                }

                // Result handling needs one row for label numbering and parent messages: the first
                // checked row, else the first row, else null.
                var methodItemViewModel = ViewModel.ItemCollection.FirstOrDefault(i => i.IsChecked) ??
                                          ViewModel.ItemCollection.FirstOrDefault();

                handleMethodResult(methodResult, methodItemViewModel);
            }

            Navigation.UnLockNavigation(500);
        }


        /// <summary>
        /// Builds the multi-edit target: an Id "0" template in MultiEdit mode. Only fields named in
        /// FieldsListForMultiEditing become editable, matched by alias first and then by code, and
        /// keyed upper-case. Example: with the list [QTY], a field with alias QTY and code Q is
        /// keyed QTY. Two fields with the same key make Add throw.
        /// </summary>
        private void callMultiEditPage(List<Item> items, Method method)
        {
            var item = new Item
            {
                Id = "0",
                DocumentId = ViewModel.DocumentId,
                AdditionalKeys = ViewModel.AdditionalKeys,
                Type = ViewModel.PositionType,
                Title = ViewModel.Title,
                ParentItemId = ViewModel.ParentItemId,
                ParentItemType = ViewModel.ParentItemType,
                Description = String.Empty,
                DescriptionInGrid = new List<FieldDescriptionInGrid>(),
                ProcessType = ViewModel.ProcessType,
            };

            ItemViewModel itemViewModel = new ItemViewModel(item, Settings.EditMode.MultiEdit)
            {
                Level = ViewModel.Level,
                NeedSaveConfirmation = items.FirstOrDefault()?.NeedSaveConfirmation == true
            };

            ProcessItemProperties properties = ViewModel.ItemProperties;

            if (properties != null)
            {
                itemViewModel.AccessParams = properties.AccessParams;

                var fieldsDictionary = new Dictionary<string, ContentField>();

                var fieldsForEditFilter = method.FieldsListForMultiEditing;

                foreach (var field in properties.Fields)
                {
                    if (fieldsForEditFilter.Contains(field.FieldsAlias))
                    {
                        fieldsDictionary.Add(field.FieldsAlias.ToUpper(), field);
                    }
                    else if (fieldsForEditFilter.Contains(field.Code))
                    {
                        fieldsDictionary.Add(field.Code.ToUpper(), field);
                    }
                }

                itemViewModel.ContentFields = fieldsDictionary;
            }

            // The edit page receives the real items and the method code. Its callback marks the
            // list for rereading and refreshes the process page.
            Navigation.SmartPush(
                new ItemEditPage(itemViewModel,
                    () =>
                    {
                        _pendingToReRead = true;
                        MessagingCenter.Send(ViewModel.ProcessViewModel,
                            Tools.Messages.NeedRefreshProcess + ViewModel.ProcessType);
                    }, items, method.Code), true);
        }

        /// <summary>
        /// Loads the attachments for the row's key value under a loading indicator. A null or empty
        /// result shows the NoAttachments toast. Otherwise a documentation page titled with the row
        /// id is pushed without animation.
        /// </summary>
        private async void openAttachment(ItemViewModel item)
        {
            if (item is null)
            {
                return;
            }

            var properties = ViewModel.ItemProperties;
            string keyValue = item.KeyValue;
            
            var requestResult = await OriginalRepository.LoadOriginals(keyValue, properties.SourceCode).ExecuteWithLoading(WmsResources.Loading);

            if (requestResult == null)
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
                return;
            }
            
            var attachmentsVm =
                requestResult
                    .Select(attachment =>
                        new AttachmentViewModel(attachment, keyValue, properties.SourceCode))
                    .ToList();
            
            if (attachmentsVm.Any())
            {

                string title = string.Format(WmsResources.AttachmentsTo, item.Id);
                Navigation.UnLockNavigation(0);
                Navigation.SmartPush(
                    new TaskDocumentationPage(attachmentsVm, title), false);
            }
            else
            {
                UserDialogs.Instance.Toast(WmsResources.NoAttachments);
            }
        }

        /// <summary>
        /// Recomputes the summary rows below the list from the cellar rules over all rows. The grid
        /// is hidden first and shown at the end, even after an exception, which is only logged.
        /// With no rules it stays hidden.
        /// </summary>
        private void reReadCellar()
        {
            CellarGrid.IsVisible = false;
            if (ViewModel.CellarRuleList == null || !ViewModel.CellarRuleList.Any())
            {
                return;
            }

            var cellarRules = ViewModel.CellarRuleList;

            int labelControlIndex = 0;
            int rowCnt = 0;
            try
            {
                var items = ViewModel.ItemCollection.Cast<ICellarItem>().ToList();
                var textPairs = CellarAggregator.GetCellarText(cellarRules, items);

                // The first run builds one grid row per text pair, with the title in column 0 and
                // the description in column 1. Later runs update the texts in place, where pair k
                // uses children 2k and 2k+1. Example: with 4 children and 3 pairs, pairs 0 and 1
                // are updated and pair 2 is skipped, because 4 >= 4 + 2 fails.
                if (CellarGrid.Children.Any())
                {
                    foreach (var textPair in textPairs)
                    {
                        if (CellarGrid.Children.Count >= labelControlIndex + 2)
                        {
                            if (CellarGrid.Children[labelControlIndex] is Label labelTitle)
                            {
                                labelTitle.Text = textPair.Item1;
                            }

                            labelControlIndex++;

                            if (CellarGrid.Children[labelControlIndex] is Label labelDescription)
                            {
                                labelDescription.Text = textPair.Item2;
                            }

                            labelControlIndex++;
                        }
                    }
                }
                else
                {
                    foreach (var textPair in textPairs)
                    {
                        CellarGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});

                        var labelTitle = new Label()
                        {
                            Text = textPair.Item1,
                            HorizontalTextAlignment = TextAlignment.Start,
                        };

                        var labelDescription = new Label()
                        {
                            Text = textPair.Item2,
                            HorizontalTextAlignment = TextAlignment.Start
                        };

                        CellarGrid.Children.Add(labelTitle, 0, rowCnt);
                        CellarGrid.Children.Add(labelDescription, 1, rowCnt);
                        rowCnt += 1;
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteToLog("ItemsPage reReadCellar : ", e.InnerException?.StackTrace, String.Empty);
            }

            CellarGrid.IsVisible = true;
        }

        /// <summary>
        /// Opens the edit page in View mode for read-only rows and Open mode otherwise. Its return
        /// callback rereads only this row. The view model's Navigation is used when it is set, else
        /// the page's own.
        /// </summary>
        private void editItem(ItemViewModel itemViewModel)
        {
            itemViewModel.EditMode =
                itemViewModel.IsReadOnly ? Settings.EditMode.View : Settings.EditMode.Open;

            var itemEditPage = new ItemEditPage(itemViewModel, async () =>
                {
                    await reReadSingleItem(itemViewModel).ExecuteWithLoading();
                });

            if (ViewModel.Navigation != null)
            {
                ViewModel.Navigation.SmartPush(itemEditPage, true);
            }
            else
            {
                Navigation.SmartPush(itemEditPage, true);
            }
        }

        /// <summary>
        /// Shared handling after a method call. Errors are shown by RequestHandler and end the
        /// handling here.
        /// </summary>
        private async void handleMethodResult(ItemMethodRequestResult methodResult, ItemViewModel itemViewModel)
        {
            var requestResult =
                RequestHandler.HandleRequestResult(new RequestHandlingParameters
                {
                    RequestResult = methodResult,
                    IsAwaitingClosureOnErrorMessage = true
                });

            if (requestResult.HasError)
            {
                return;
            }

            // A ZPL label is printed under a number made of the document id and item id joined by
            // a space.
            string label = methodResult?.ZplLabel;
            if (!String.IsNullOrWhiteSpace(label))
            {
                string labelNumber = itemViewModel?.DocumentId + " " + itemViewModel?.Id;
                ReportPrinter.Print(labelNumber, label);
            }

            Item incomingItem = methodResult?.Item;
            // With ReRead, the list starts refreshing and LastRefresh is stamped. The parent page
            // is told to reread when the row has a parent, and the process page refreshes.
            if (methodResult is { ReRead: true })
            {
                ItemsListView?.BeginRefresh();
                ViewModel.LastRefresh = DateTime.Now;
                string sendMessagePrefix = "SendMessageRereadParentItem" + ViewModel.ParentItemType;
                if (!String.IsNullOrEmpty(itemViewModel?.ParentItemId))
                {
                    MessagingCenter.Send(itemViewModel, sendMessagePrefix);
                }

                MessagingCenter.Send(ViewModel.ProcessViewModel,
                    Tools.Messages.NeedRefreshProcess + ViewModel.ProcessType);
            }
        }

        /// <summary>
        /// Drives the scroll button and the paging of older rows as rows appear.
        /// </summary>
        private void onItemsAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            var item = e.Item as ItemViewModel;

            var index = ViewModel.ItemCollection.IndexOf(item);

            // When the row with index 7 appears, the search field loses focus.
            if (index == 7)
            {
                EntrySearchText.Unfocus();
            }

            // Direction is judged only more than 3 s after the last load, so rows appearing during
            // a load don't flip it. Example: previous index 10 and now 12 gives the down arrow and
            // ScrollTo Finish; now 5 gives the up arrow and Start. The same index again hides the
            // button.
            if ((DateTime.Now - _lastDateTimeOnLoading).TotalSeconds > 3)
            {
                if (index >= _previousProcessIndex)
                {
                    ButtonItemsScroll.IsVisible = true;
                    ButtonItemsScroll.ImageSource = ImageSource.FromFile("down_white.png");
                    ViewModel.ScrollTo = Settings.DirectionScroll.Finish;
                }
                else
                {
                    ButtonItemsScroll.IsVisible = true;
                    ButtonItemsScroll.ImageSource = ImageSource.FromFile("up_white.png");
                    ViewModel.ScrollTo = Settings.DirectionScroll.Start;
                }
            }

            if (index == _previousProcessIndex)
            {
                ButtonItemsScroll.IsVisible = false;
            }

            _previousProcessIndex = index;

            var bc = BindingContext as TimelineViewModelBase<ItemViewModel>;
            if (bc == null)
            {
                return;
            }

            // Paging needs all of these: a list source, a stamped load time, at least 4 s since
            // that stamp, more data, and the appearing row being the last one. A MinValue stamp is
            // replaced with now and the method returns, so after a reset paging waits at least 4
            // s.
            double seconds = (DateTime.Now - _lastDateTimeOnLoading).TotalSeconds;

            if (!(ItemsListView?.ItemsSource is IList itemsList) ||
                _lastDateTimeOnLoading == DateTime.MinValue ||
                seconds < 4 ||
                !bc.HasMoreData || e.Item != itemsList[itemsList.Count - 1])
            {
                if (_lastDateTimeOnLoading == DateTime.MinValue)
                {
                    _lastDateTimeOnLoading = DateTime.Now;
                }

                return;
            }

            if (bc.IsBusy)
            {
                return;
            }

            // Loads older rows with layout changes grouped in a batch, then restamps the load
            // time.
            BatchBegin();
            bc.LoadPreviousElementsCommand.Execute(null);
            BatchCommit();

            _lastDateTimeOnLoading = DateTime.Now;
        }

        private void itemsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clears the selection, so a tapped row doesn't stay highlighted.
            ItemsListView.SelectedItem = null;
        }

        /// <summary>
        /// Asks the server which of the given keys apply to the items. A failure returns an empty
        /// list; a success returns the server's list unchanged.
        /// </summary>
        private async Task<List<string>> getAvailableMethods(List<Item> items, IEnumerable<string> methodCodes)
        {
            List<string> availableMethods = new List<string>();
            var availableMethodsRequestResult = await WebRequestsService.GetItemAvailableMultyMethods(
                items,
                methodCodes.ToList());

            if (!availableMethodsRequestResult.Success)
            {
                return availableMethods;
            }

            availableMethods = availableMethodsRequestResult.AvailableMethodsCodes;

            return availableMethods;
        }

        /// <summary>
        /// Returns false only when the server check succeeds and the user answers No. An
        /// unsuccessful check returns true without a prompt.
        /// </summary>
        private async Task<bool> checkItemMultyMethodConfirmation(List<Item> items, string methodCode,
            string methodName)
        {
            var methodConfirmationResult =
                await WebRequestsService.CheckItemMultyMethodConfirmation(items, methodCode);

            if (methodConfirmationResult.Success)
            {
                string confirmationMessage =
                    string.Format(WmsResources.RunMethod, methodName);
                if (!string.IsNullOrEmpty(methodConfirmationResult.SuccessMessage))
                {
                    confirmationMessage = methodConfirmationResult.SuccessMessage;
                }

                bool decision = await DisplayAlert(confirmationMessage,
                    null, WmsResources.Yes, WmsResources.No);
                if (!decision)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Enter in the QR entry passes its text to the view model. The entry is cleared only when
        /// the scan was handled.
        /// </summary>
        private async void onScanEntryCompleted(object sender, EventArgs e)
        {
            bool ifScanned = _inputedQrText != null;

            if (ifScanned && await ViewModel.HandleScanResult(_inputedQrText.Text))
            {
                _inputedQrText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Starts the search on a pool thread. searchBarChange marshals the work back to the main
        /// thread.
        /// </summary>
        private void onSearchEntryCompleted(object sender, EventArgs e)
        {
            Task.Run(searchBarChange());
        }

        /// <summary>
        /// Debounce for scanner input in the QR entry. Deletions are ignored, and so is a
        /// one-character addition more than 100 ms after the previous change, which counts as
        /// typing. Any other change cancels the pending timer and starts a 2.5 s one; if no such
        /// change follows, the text is handled on the UI context. Example: a scanner sending 12
        /// characters 10 ms apart restarts the timer each time and is handled once, 2.5 s after the
        /// last character.
        /// </summary>
        private void onScanEntryTextChanged(object sender, TextChangedEventArgs e) 
        {
            var currentTime = DateTime.Now;
            var deltaTimeMilliSec = (currentTime - _lastScanTextChanged).TotalMilliseconds;
            _lastScanTextChanged = currentTime;

            var lengthDelta = e.NewTextValue.Length - (e.OldTextValue == null ? 0 : e.OldTextValue.Length);
            if (lengthDelta < 0)
            {
                return;
            }

            if (lengthDelta == 1 && deltaTimeMilliSec > 100)
            {
                return;
            }

            // Exchange swaps in a new source and cancels the old one. The old delay then ends as
            // canceled, and OnlyOnRanToCompletion skips its continuation.
            Interlocked.Exchange(ref _cancellationTokenSource, new CancellationTokenSource()).Cancel();

            Task.Delay(TimeSpan.FromSeconds(2.5), _cancellationTokenSource.Token)
                .ContinueWith(async (task) =>
                        {
                            await ViewModel.HandleScanResult(_inputedQrText.Text);
                        },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Keeps SearchText in step with the field and restores the search icon when the field is
        /// empty. A search reset runs only when the text goes from non-empty to empty, such as
        /// after clearing.
        /// </summary>
        private void onSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_entrySearchText.InputView is AutoSelectionEntry entrySearchText)
            {
                ViewModel.SearchText = entrySearchText.Text;
                if (string.IsNullOrEmpty(entrySearchText.Text))
                {
                    _entrySearchText.TrailingView = _searchButton;
                }
            }

            if (!string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrEmpty(e.OldTextValue))
            {
                return;
            }

            Task.Run(searchBarChange());
        }

        /// <summary>
        /// Returns an action that, on the main thread, copies the current field text into
        /// SearchText and runs ResetItemsCommand.
        /// </summary>
        private Action searchBarChange()
        {
            return () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_entrySearchText.InputView is AutoSelectionEntry entrySearchText)
                    {
                        ViewModel.SearchText = entrySearchText.Text;
                        ViewModel.ResetItemsCommand.Execute(null);
                    }
                });
            };
        }

        /// <summary>
        /// Empties the field and restores the search icon. The ClearSearchEntry message calls it.
        /// </summary>
        private void ClearSearchEntry()
        {
            if (_entrySearchText.InputView is AutoSelectionEntry entrySearchText)
            {
                entrySearchText.Text = string.Empty;
                _entrySearchText.TrailingView = _searchButton;
            }
        }

        /// <summary>
        /// Wired scanners send characters through a keyboard listener. While the QR entry has
        /// focus, incoming characters are dropped and the buffer is cleared. Other characters are
        /// appended until a newline. A non-blank buffer is then passed to the view model without
        /// awaiting, shown in a toast and cleared. Unsubscribing first keeps one handler per page.
        /// </summary>
        private void subscribeExternalScanner()
        {
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener);
            MessagingCenter.Subscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener,
                (sender, args) =>
                {
                    if (this.InputedQrText.IsFocused)
                    {
                        this._scannedQr = string.Empty;
                        return;
                    }

                    if (args != '\n')
                    {
                        this._scannedQr += args;
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(_scannedQr))
                    {
                        return;
                    }

                    var handleScanItemTask = ViewModel.HandleScanResult(_scannedQr);

                    UserDialogs.Instance.Toast(_scannedQr);
                    _scannedQr = string.Empty;
                });
        }

        /// <summary>
        /// Registers this page's handlers on ApplicationBase.Current. Most names have the position
        /// type appended, so pages of other position types ignore them.
        /// </summary>
        private void subscribeAllMessages()
        {
            string sendMessagePrefix = "RereadParentItem" + ViewModel.PositionType;
            // The parent-reread message for this position type resets the whole list.
            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current, sendMessagePrefix,
                (parentItemViewModel) => { this.ViewModel.ResetItemsCommand.Execute(null); });

            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemsDirectionScroll), (sender, item) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ItemsListView.ScrollTo(item, ScrollToPosition.End, false);
                    });
                });

            // Moves synced rows between the list and Realm when connectivity changes, and only
            // with offline mode on. Offline (UWP without constrained network, or Android without
            // internet), synced rows are saved locally with QrCode set to the row Id. Online,
            // synced local items are deleted. Both paths then reload and ask NeedSync to update
            // the toolbar.
            MessagingCenter.Subscribe<ApplicationBase>(ApplicationBase.Current, Tools.Messages.OperationsInLocalDb, async (itemViewModel) =>
                {
                    if (!Settings.AutomaticallyOfflineMode)
                    {
                        return;
                    }

                    bool conditionIOs = Device.RuntimePlatform == Device.UWP &&
                                        !ApplicationBase.IsConstrainedNetworkReachable;

                    bool conditionAndroid = Device.RuntimePlatform == Device.Android &&
                                            Connectivity.NetworkAccess != NetworkAccess.Internet;

                    if (conditionIOs || conditionAndroid)
                    {
                        var itemsToImportIntoDb = ViewModel.ItemCollection.Where(item => item.IsSync);

                        foreach (var item in itemsToImportIntoDb)
                        {
                            var itemToImportIntoDb = new Item()
                            {
                                QrCode = item.Id,
                                DocumentId = item.DocumentId,
                                Type = item.Type,
                                Description = item.Description,
                                DescriptionInGrid = item.DescriptionInGrid,
                                Content = item.Content,
                                StripHexColor = item.StripHexColor,
                                Title = item.Title,
                                TimeStamp = item.Time,
                                IsSync = item.IsSync,
                                ProcessType = item.ProcessType
                            };

                            _itemRealmRepository.SaveItem(itemToImportIntoDb);
                        }
                    }
                    else
                    {
                        var itemsToExportFromDb = _itemRealmRepository
                            .RetrieveItems(ViewModel.DocumentId, ViewModel.PositionType)
                            .FindAll(item => item.IsSync);

                        foreach (var item in itemsToExportFromDb)
                        {
                            _itemRealmRepository.DeleteItem(item);
                        }
                    }

                    await ViewModel.LoadDocumentPositions();
                    MessagingCenter.Send(ApplicationBase.Current, Tools.Messages.NeedSync);
                });

            // Shows one sync toolbar item, found by its text, while the page is online and any row
            // is unsynced, and removes it otherwise. Adding it also runs RefreshElementsCommand
            // and logs any failure. A click syncs this document and type through
            // DocumentController and then reloads.
            MessagingCenter.Subscribe<ApplicationBase>(ApplicationBase.Current, Tools.Messages.NeedSync,
                (itemViewModel) =>
                {
                    var syncItem = ToolbarItems.FirstOrDefault(n => n.Text.CompareEx(WmsResources.SyncData));

                    var itemsNeedToBeSynced = ViewModel.ItemCollection?.Where(p => p.IsSync == false);

                    if (itemsNeedToBeSynced != null && ApplicationBase.IsConstrainedNetworkReachable &&
                        itemsNeedToBeSynced.Any())
                    {
                        var documentsController = DocumentController.Instance;

                        if (syncItem != null) return;

                        string iconSource = Device.RuntimePlatform == Device.iOS
                            ? "refresh.png"
                            : "sync_white.png";

                        syncItem = new ToolbarItem
                        {
                            Text = WmsResources.SyncData,
                            IconImageSource = iconSource
                        };

                        syncItem.Clicked += async (sender, args) =>
                        {
                            documentsController.SyncItems(ViewModel.DocumentId, ViewModel.PositionType);

                            if (ViewModel.ItemCollection.Select(p => p.IsSync == false).Any() && syncItem != null)
                            {
                                ToolbarItems.Remove(syncItem);
                            }

                            await ViewModel.LoadDocumentPositions();
                        };

                        try
                        {
                            ViewModel.RefreshElementsCommand
                                .Execute(null);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteToLog("Items RefreshElementsCommand : ", e.InnerException?.StackTrace, String.Empty);
                        }

                        ToolbarItems.Add(syncItem);
                    }
                    else
                    {
                        if (syncItem != null)
                        {
                            ToolbarItems.Remove(syncItem);
                        }
                    }
                });

            // Cellar requests from the view model recompute the summary.
            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ReReadCellar), (model) => { reReadCellar(); });

            // Pages with a parent item listen to LocateChildItem and top-level pages to
            // LocateItem. Both mark the row selected and scroll it to the top on the main thread.
            // unSubscribeFromAllMessages chooses the name by the same test.
            if (!string.IsNullOrWhiteSpace(ViewModel.ParentItemId))
            {
                MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(ApplicationBase.Current,
                    wrapMessageForPositionType(Tools.Messages.LocateChildItem),
                    (sender, item) =>
                    {
                        item.IsSelected = true;
                        Device.BeginInvokeOnMainThread(() => { ItemsListView.ScrollTo(item, ScrollToPosition.Start, false); });
                    });
            }
            else
            {
                MessagingCenter.Subscribe<ProcessPositionsTypeViewModel, ItemViewModel>(ApplicationBase.Current,
                    wrapMessageForPositionType(Tools.Messages.LocateItem),
                    (sender, item) =>
                    {
                        item.IsSelected = true;
                        Device.BeginInvokeOnMainThread(() => { ItemsListView.ScrollTo(item, ScrollToPosition.Start, false); });
                    });
            }

            // Toggles one row's checkbox. Without CheckValid it flips at once. Otherwise the
            // server validates the new value first: an error leaves the box unchanged, success
            // flips it, and ReRead sends ItemSaved so the row is reread.
            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.CheckPosition), async (itemViewModel) =>
                {
                    if (this.ViewModel.PositionType != itemViewModel.Type)
                    {
                        return;
                    }

                    bool isCheckedNewValue = !itemViewModel.IsChecked;

                    if (!itemViewModel.AccessParams.CheckValid)
                    {
                        itemViewModel.IsChecked = isCheckedNewValue;
                        return;
                    }

                    var result = await WebRequestsService.MultiSelectItemValid(ViewModel.ProcessViewModel.Process,
                        itemViewModel.Item, isCheckedNewValue);

                    var requestResult =
                        RequestHandler.HandleRequestResult(new RequestHandlingParameters
                        {
                            RequestResult = result
                        });

                    if (requestResult.HasError)
                    {
                        return;
                    }


                    itemViewModel.IsChecked = isCheckedNewValue;

                    if (result.ReRead)
                    {
                        MessagingCenter.Send(itemViewModel, wrapMessageForPositionType(Tools.Messages.ItemSaved));
                    }
                });

            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ResetItems),
                (sender) => { _lastDateTimeOnLoading = DateTime.MinValue; });

            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.EditItem), editItem);

            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.MultiSelectionModeState),
                (itemViewModel) =>
                {
                    var properties = ViewModel.ItemProperties;
                    if (properties?.AccessParams?.HasMultiChoice != true)
                    {
                        return;
                    }

                    bool newShowValue = !ViewModel.ShowMultiChoiceButtons;
                    ViewModel.ShowMultiChoiceButtons = newShowValue;

                    setMultiChoiceMenuButton();

                    string result = newShowValue ? WmsResources.Enabled : WmsResources.Disabled;
                    UserDialogs.Instance.Toast(result + " " + WmsResources.MultiSelectionMode);
                });

            // Checks every row if any row is unchecked, else unchecks them all. Example: 3 rows
            // with one unchecked become all checked; all checked become all unchecked.
            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.CheckAllPositions),
                (itemViewModel) =>
                {
                    if (this.ViewModel.PositionType != itemViewModel.Type)
                    {
                        return;
                    }

                    bool newIsCheckedValue = ViewModel.ItemCollection.Any(i => i.IsChecked == false);

                    foreach (var item in this.ViewModel.ItemCollection)
                    {
                        item.IsChecked = newIsCheckedValue;
                    }
                });

            MessagingCenter.Subscribe<ApplicationBase>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.NewItemsAdded),
                (processesViewModel) =>
                {
                    // Shows the refresh hint when the view model reports changes.
                    NeedRefreshButton.IsVisible = ViewModel.ItemsHasChanges;
                });

            // Starts a print queue. A copy is used so that the RemoveAt in OpenNextPrintPage
            // doesn't change the sender's list.
            MessagingCenter.Subscribe<List<string>>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemPreviousPage), (printLabels) =>
                {
                    if (printLabels.Any())
                    {
                        var newList = new List<string>(printLabels);
                        Navigation.SmartPush(
                            new LocalPrintPage(newList.First(), () => { OpenNextPrintPage(newList); }), true);
                    }
                });

            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemSaved), async (itemViewModel) =>
                {
                    // After a save, the row is reread and SetRefreshingRowHeight runs on the view
                    // model.
                    await reReadSingleItem(itemViewModel).ExecuteWithLoading();
                    ViewModel.SetRefreshingRowHeight();
                });

            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.OpenItem), editItem);

            MessagingCenter.Subscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.MoreItemOptions), async (sender) =>
                {
                    // Navigation is locked while the row menu runs and released with a 500 ms
                    // delay. The list then refreshes if CanRefresh allows it.
                    Navigation.LockNavigation();
                    await moreItemOptionsHandler(sender);
                    Navigation.UnLockNavigation(500);

                    if (ViewModel.CanRefresh)
                    {
                        ViewModel.RefreshElementsCommand.Execute(null);
                    }
                });

            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ChangeButton), (processViewModel) =>
                {
                    // Shows the clear button in place of the search icon when the search text is
                    // non-empty.
                    if (_entrySearchText.InputView is AutoSelectionEntry entrySearchText)
                    {
                        if (!string.IsNullOrEmpty(entrySearchText.Text))
                        {
                            _entrySearchText.TrailingView = _clearButton;
                        }
                    }
                });

            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ClearSearchEntry), (processViewModel) => { ClearSearchEntry(); });

            MessagingCenter.Subscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.UnfocusSearchBar),
                (processViewModel) => { EntrySearchText.Unfocus(); });

            // Codes scanned for this page arrive on a name that includes its Id, which OnAppearing
            // sets on the scanner providers.
            if (ViewModel.CanScanQr)
            {
                MessagingCenter.Subscribe<string>(ApplicationBase.Current,
                    "BarcodeScanedOnPage" + Id.ToString(), async (scannedCode) =>
                    {
                        await ViewModel.HandleScanResult(scannedCode);
                    });
            }

            // Keyboard-listener scanning is used only when the wired-scanner setting is on.
            if (Common.CoreStandard.Helpers.Settings.ScanWithWiredScanner)
            {
                subscribeExternalScanner();
            }
        }

        /// <summary>
        /// Counterpart of subscribeAllMessages, run before it in the constructor. The parent-reread
        /// name is built the same way as there.
        /// </summary>
        private void unSubscribeFromAllMessages()
        {
            string sendMessagePrefix = "RereadParentItem" + ViewModel.PositionType;
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                Tools.Messages.ChangeButton);
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                Tools.Messages.ClearSearchEntry);
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                Tools.Messages.UnfocusSearchBar);
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current, sendMessagePrefix);
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel, ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemsDirectionScroll));
            MessagingCenter.Unsubscribe<ApplicationBase>(ApplicationBase.Current,
                Tools.Messages.OperationsInLocalDb);
            MessagingCenter.Unsubscribe<ApplicationBase>(ApplicationBase.Current,
                Tools.Messages.NeedSync);
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ReReadCellar));
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel, ItemViewModel>(ApplicationBase.Current,
                !string.IsNullOrWhiteSpace(ViewModel.ParentItemId)
                    ? wrapMessageForPositionType(Tools.Messages.LocateChildItem)
                    : wrapMessageForPositionType(Tools.Messages.LocateItem));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.CheckPosition));
            MessagingCenter.Unsubscribe<ProcessPositionsTypeViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ResetItems));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.EditItem));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.MultiSelectionModeState));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.CheckAllPositions));
            MessagingCenter.Unsubscribe<ApplicationBase>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.NewItemsAdded));
            MessagingCenter.Unsubscribe<List<string>>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemPreviousPage));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.ItemSaved));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.MoreItemOptions));
            MessagingCenter.Unsubscribe<ItemViewModel>(ApplicationBase.Current,
                wrapMessageForPositionType(Tools.Messages.OpenItem));
            MessagingCenter.Unsubscribe<string>(ApplicationBase.Current, "BarcodeScanedOnPage" + Id.ToString());
            MessagingCenter.Unsubscribe<IKeyboardListener, char>(this, Common.CoreStandard.Tools.Messages.KeyboardListener);
        }

        /// <summary>
        /// Appends the position type, so message M on a page with position type P becomes M
        /// followed by P.
        /// </summary>
        private string wrapMessageForPositionType(string messagePart)
        {
            return messagePart + ViewModel.PositionType;
        }
    }
}

/*
 * Lists the positions of one type in a document, or the children of one parent position, paged by
 * time. The constructor copies the document's id, type and keys from its ProcessViewModel. load
 * serves the base class's LoadPrevious and LoadNext: it reads the local store in automatic offline
 * mode and otherwise calls GetDocumentPositions. HandleScanResult either saves an unsynced local
 * Item or sends the code to the server, then applies the reply by replacing the list, locating a
 * row, opening an edit or child screen, or reloading. Most messages carry PositionType in their
 * key. createRow builds each ItemViewModel and lays per-position fields over the type's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using WmsStandard.Resources;
using Xamarin.Forms;

namespace WmsStandard.ViewModel
{
    /// <summary>
    /// The positions of one type in one document, or the children of one position, paged by time
    /// from the server, or read from the local store in offline mode.
    /// </summary>
    public class ProcessPositionsTypeViewModel : ListViewModelBase<ItemViewModel>
    {
        private bool _itemsHasChanges;
        private bool _showMultiChoiceButtons;
        private Command _resetItemsCommand;

        /// <summary>
        /// Leaves every get-only property null and Level at 1, so CanScanQr and InputQr are false
        /// and Methods is null.
        /// </summary>
        public ProcessPositionsTypeViewModel()
        {
        }

        public ProcessPositionsTypeViewModel(ProcessViewModel processViewModel, ProcessPositionType positionType, ProcessItemProperties itemProperties, ItemViewModel parentItem)
        {
            ProcessViewModel = processViewModel;
            PositionType = positionType.Id;
            ProcessType = processViewModel.Type;
            DocumentId = processViewModel.Id;
            AdditionalKeys = processViewModel.AdditionalKeys;
            ItemProperties = itemProperties;
            // A null parentItem lists the document's top-level positions, and the title falls back
            // to the document's title.
            ParentItemId = parentItem?.Id;
            ParentItemType = parentItem?.Type;
            Title = parentItem?.Title ?? processViewModel.Title;
            // Starts from the configured multi-choice state; false when the properties or their
            // access params are missing.
            _showMultiChoiceButtons = itemProperties?.AccessParams?.DefaultMultiChoiceEnableState == true;
        }

        public ProcessViewModel ProcessViewModel { get; }

        public string PositionType { get; }

        public string ProcessType { get; }

        public string DocumentId { get; }

        public string ParentItemId { get; }

        public string ParentItemType { get; }

        public Dictionary<string, object> AdditionalKeys { get; }

        public ProcessItemProperties ItemProperties { get; }

        /// <summary>
        /// Copied into each row. A scan reply that opens children sends "OpenChildItems" with the
        /// row's Level + 1, so rows on level 1 open level 2.
        /// </summary>
        public int Level { get; set; } = 1;

        public INavigation Navigation { get; set; }

        public ObservableCollectionFast<ItemViewModel> ItemCollection => Elements;

        public bool ItemsHasChanges
        {
            get => _itemsHasChanges;
            set => SetPropertyChanged(ref _itemsHasChanges, value);
        }

        public bool ShowMultiChoiceButtons
        {
            get => _showMultiChoiceButtons;
            // Raises no property change. It pushes the value to every current row, and createRow
            // gives new rows the same value.
            set
            {
                _showMultiChoiceButtons = value;
                foreach (var item in Elements)
                    item.ShowMultiChoiceButton = value;
            }
        }

        public override bool CanScanQr => ItemProperties?.CanScanQr == true;

        public override bool InputQr => ItemProperties?.InputQr == true;

        protected override List<Method> Methods => ItemProperties?.Methods;

        public Command ResetItemsCommand => _resetItemsCommand ?? (_resetItemsCommand = new Command(async () => await Reset()));

        public Task LoadDocumentPositions() => Reload();

        public override async Task<bool> HandleScanResult(string code)
        {
            // A blank code returns false, so the page keeps its entry text.
            if (string.IsNullOrWhiteSpace(code))
                return false;

            // Offline the code becomes a local position, sent to the server on the next sync.
            if (!ApplicationBase.IsConstrainedNetworkReachable)
            {
                // No network and no automatic offline mode: the user gets a toast and the scan is
                // rejected.
                if (!Settings.AutomaticallyOfflineMode)
                {
                    UserDialogs.Instance.Toast(WmsResources.NeedConnection);
                    return false;
                }

                // The code fills both QrCode and Description, the time is now and IsSync is false.
                // If the save fails, the scan is rejected.
                var local = new Item { DocumentId = DocumentId, Type = PositionType, ProcessType = ProcessType, ParentItemId = ParentItemId, QrCode = code, Description = code, Title = Title, TimeStamp = DateTime.Now, IsSync = false, Content = new ObservableDictionary<string, object>() };
                if (!ItemRealmRepository.Instance.SaveItem(local))
                    return false;

                // The local row goes to the top, ahead of the loaded rows.
                Elements.Insert(0, createRow(local, null));
                ReReadCellar();
                return true;
            }

            // A new Item with Id "0" carries the list's keys, parent and type to the server along
            // with the code.
            var item = new Item { Id = "0", Type = PositionType, DocumentId = DocumentId, ParentItemId = ParentItemId, ParentItemType = ParentItemType, ProcessType = ProcessType, AdditionalKeys = AdditionalKeys };
            // The question is asked only when NeedScanConfirmation is set; a No rejects the scan
            // before the scan request is sent.
            if (ItemProperties?.NeedScanConfirmation == true && !await ConfirmScan(await WebRequestsService.CheckItemScanConfirmation(item, code)))
                return false;

            var result = await WebRequestsService.DocumentPositionsScanQr(ProcessViewModel.Process, item, PositionType, code, null, ProcessType);
            if (Failed(result))
                return false;

            // A returned list replaces all rows, and its paging flag and counts replace the
            // current ones.
            if (result.ItemList != null)
            {
                HasMoreData = result.ItemList.HasMoreData;
                SetRowsLoaded(result.ItemList.ShowLoadQuantity, result.ItemList.LoadTitle, result.ItemList.TotalPositionQuantity, result.ItemList.RemainPositionQuantity);
                ResetElements(result.ItemList.ProcessPositionsList?.Select(i => createRow(i, result.ItemList.ProcessItemsProperties)));
                ReReadCellar();
            }

            if (result.ItemToLocate != null)
            {
                // The row to locate is matched by Id through CompareEx. If it is not loaded, it is
                // built from the reply and put at the top.
                var row = Elements.FirstOrDefault(i => i.Id.CompareEx(result.ItemToLocate.Id));
                if (row == null)
                {
                    row = createRow(result.ItemToLocate, null);
                    Elements.Insert(0, row);
                }

                // Child lists use a separate locate key from top-level lists.
                var locate = string.IsNullOrWhiteSpace(ParentItemId) ? Tools.Messages.LocateItem : Tools.Messages.LocateChildItem;
                MessagingCenter.Send(this, locate + PositionType, row);

                // The edit screen wins over opening children when the reply asks for both.
                if (result.ShowEditScreen)
                    MessagingCenter.Send(row, Tools.Messages.EditItem + PositionType);
                else if (result.OpenChildPositions)
                    MessagingCenter.Send(row, "OpenChildItems" + (row.Level + 1));
            }

            // A reload runs last, after any replace or locate.
            if (result.ReRead)
                await Reset();

            return true;
        }

        protected override async Task Reset()
        {
            // Clears the change flag and announces the reset before the positions load again.
            ItemsHasChanges = false;
            MessagingCenter.Send(this, Tools.Messages.ResetItems + PositionType);
            await LoadDocumentPositions();
        }

        protected override Task<IEnumerable<ItemViewModel>> LoadPrevious(DateTime value) => load(value, ItemViewModel.Direction.BackWard);

        protected override Task<IEnumerable<ItemViewModel>> LoadNext(DateTime value) => load(value, ItemViewModel.Direction.Forward);

        protected override void SendSearchMessage(string message) => MessagingCenter.Send(this, message + PositionType);

        protected override void SendDirectionScroll(ItemViewModel element) => MessagingCenter.Send(this, Tools.Messages.ItemsDirectionScroll + PositionType, element);

        protected override void SendReReadCellar() => MessagingCenter.Send(this, Tools.Messages.ReReadCellar + PositionType);

        /// <summary>
        /// key is the time boundary of the page, and direction tells whether to load older or newer
        /// rows.
        /// </summary>
        private async Task<IEnumerable<ItemViewModel>> load(DateTime key, ItemViewModel.Direction direction)
        {
            // In offline mode the local positions come all at once, into an empty list.
            if (!ApplicationBase.IsConstrainedNetworkReachable && Settings.AutomaticallyOfflineMode)
            {
                HasMoreData = false;
                // HasMoreData false stops further paging. Once rows exist, null adds nothing more,
                // so the local rows are read only once.
                return Elements.Any() ? null : ItemRealmRepository.Instance.RetrieveItems(DocumentId, PositionType).Select(i => createRow(i, null)).ToList();
            }

            var result = await WebRequestsService.GetDocumentPositions(new ProcessItemRetrieveParams
            {
                ProcessPositionTypeCode = PositionType,
                ProcessTypeCode = ProcessType,
                DocumentId = DocumentId,
                ParentItemId = ParentItemId,
                SearchQuery = SearchText,
                SearchDateTime = key,
                Direction = (int)direction,
                AdditionalFilter = AdditionalFilter,
                AdditionalKeys = AdditionalKeys
            });

            if (Failed(result))
                return null;

            // Only backward pages update HasMoreData; forward pages leave it as it was.
            if (direction == ItemViewModel.Direction.BackWard)
                HasMoreData = result.HasMoreData;

            // The loaded-count text is refreshed with every server page.
            SetRowsLoaded(result.ShowLoadQuantity, result.LoadTitle, result.TotalPositionQuantity, result.RemainPositionQuantity);
            // The positions scanned offline lead the first page until they are synced.
            var local = Elements.Any() ? new List<Item>() : ItemRealmRepository.Instance.RetrieveItemsForSync(DocumentId, PositionType);
            // A null server list counts as empty, and local rows come first.
            return local.Concat(result.ProcessPositionsList ?? new List<Item>()).Select(i => createRow(i, result.ProcessItemsProperties)).ToList();
        }

        private ItemViewModel createRow(Item item, Dictionary<string, List<ContentField>> itemsProperties)
        {
            // ProcessType is always overwritten, while the item's own AdditionalKeys are kept when
            // present.
            item.ProcessType = ProcessType;
            item.AdditionalKeys = item.AdditionalKeys ?? AdditionalKeys;

            var row = new ItemViewModel(item, ItemProperties)
            {
                Level = Level,
                ParentItemId = ParentItemId,
                ShowMultiChoiceButton = ShowMultiChoiceButtons
            };

            // Fields given for one position replace its type's fields under the same key.
            if (item.Id != null && itemsProperties != null && itemsProperties.TryGetValue(item.Id, out var fields))
            {
                // The key is the upper-cased alias when there is one, otherwise the upper-cased
                // code. For example, alias "qty" writes to "QTY".
                foreach (var field in fields)
                    row.ContentFields[string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper()] = field;
            }

            return row;
        }
    }
}

/*
 * Lists the documents of one process type, paged by time. load serves the base class's
 * LoadPrevious and LoadNext: whenever the network is unreachable it reads DocumentRealmRepository,
 * and otherwise it calls GetDocumentsList. HandleScanResult saves an unsynced local Process while
 * offline, or sends the code to DocumentScanQr and applies the reply by replacing, locating,
 * opening or reloading. createRow builds each ProcessViewModel and hands it the position
 * properties, open type, multi-choice flag and any tab icons. LoadDocuments(true) fetches the
 * icons before the first page, so rows created afterwards get them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.CoreStandard;
using Common.CoreStandard.Tools;
using WmsStandard.Helpers;
using WmsStandard.Model;
using WmsStandard.Repository;
using Xamarin.Forms;

namespace WmsStandard.ViewModel
{
    /// <summary>
    /// The documents of one process type, paged by time from the server, or read from the local
    /// store while offline.
    /// </summary>
    public class ProcessesViewModel : ListViewModelBase<ProcessViewModel>
    {
        private bool _processesHasChanges;
        private Command _resetDocumentsCommand;
        private Dictionary<string, string> _tabImages;

        public ProcessesViewModel()
        {
        }

        public ProcessesViewModel(string name, string type)
        {
            // Title and TitleText both start as the given name.
            Title = TitleText = name;
            Type = type;
        }

        public string Type { get; set; }

        public string TitleText { get; set; }

        public ProcessProperties ProcessProperties { get; set; }

        public Dictionary<string, ProcessItemProperties> ProcessItemProperties { get; set; }

        /// <summary>
        /// Copied into each row that createRow builds.
        /// </summary>
        public int OpenType { get; set; }

        /// <summary>
        /// A plain property: changing it later affects only rows created afterwards, not the rows
        /// already loaded.
        /// </summary>
        public bool ShowMultiChoiceButtons { get; set; }

        public ObservableCollectionFast<ProcessViewModel> ProcessCollection => Elements;

        public bool ProcessesHasChanges
        {
            get => _processesHasChanges;
            set => SetPropertyChanged(ref _processesHasChanges, value);
        }

        public override bool CanScanQr => ProcessProperties?.CanScanQr == true;

        public override bool InputQr => ProcessProperties?.InputQr == true;

        protected override List<Method> Methods => ProcessProperties?.Methods;

        public Command ResetDocumentsCommand => _resetDocumentsCommand ?? (_resetDocumentsCommand = new Command(async () => await Reset()));

        public async Task LoadDocuments(bool firstLoad)
        {
            // The tab icons of the positions (iOS) are fetched once, with the first page.
            if (firstLoad && Device.RuntimePlatform == Device.iOS && ApplicationBase.IsConstrainedNetworkReachable)
                _tabImages = await PositionIconHelper.GetIconPaths(Type);

            await Reload();
        }

        public override async Task<bool> HandleScanResult(string code)
        {
            // A blank code returns false, so the page keeps its entry text.
            if (string.IsNullOrWhiteSpace(code))
                return false;

            // Offline the code becomes a local document, sent to the server on the next sync.
            if (!ApplicationBase.IsConstrainedNetworkReachable)
            {
                // The code fills both QrCode and Description. If the save fails, the scan is
                // rejected.
                var local = new Process { Type = Type, QrCode = code, Description = code, Title = Title, TimeStamp = DateTime.Now, IsSync = false };
                if (!DocumentRealmRepository.Instance.SaveDocument(local))
                    return false;

                Elements.Insert(0, createRow(local, null));
                ReReadCellar();
                return true;
            }

            // The server gets a Process holding only the type, along with the code.
            var process = new Process { Type = Type };
            // The question is asked only when NeedScanConfirmation is set; a No rejects the scan
            // before the scan request is sent.
            if (ProcessProperties?.NeedScanConfirmation == true && !await ConfirmScan(await WebRequestsService.CheckProcessScanConfirmation(process, code)))
                return false;

            var result = await WebRequestsService.DocumentScanQr(process, code);
            if (Failed(result))
                return false;

            // A returned list replaces all rows, and its paging flag and counts replace the
            // current ones.
            if (result.ProcessList != null)
            {
                HasMoreData = result.ProcessList.HasMoreData;
                SetRowsLoaded(result.ProcessList.ShowLoadQuantity, result.ProcessList.LoadTitle, result.ProcessList.TotalProcessCount, result.ProcessList.RemainProcessCount);
                ResetElements(result.ProcessList.ProcessesList?.Select(p => createRow(p, result.ProcessList.ProcessesProperties)));
                ReReadCellar();
            }

            if (result.ProcessToLocate != null)
            {
                // The document to locate is matched by Id through CompareEx. If it is not loaded,
                // it is built from the reply and put at the top.
                var row = Elements.FirstOrDefault(p => p.Id.CompareEx(result.ProcessToLocate.Id));
                if (row == null)
                {
                    row = createRow(result.ProcessToLocate, null);
                    Elements.Insert(0, row);
                }

                MessagingCenter.Send(this, Tools.Messages.LocateProcess + Type, row);

                // The edit screen wins over opening positions. Both messages have the row as
                // sender and no type in their key.
                if (result.ShowEditScreen)
                    MessagingCenter.Send(row, Tools.Messages.EditProcess);
                else if (result.OpenPositions)
                    MessagingCenter.Send(row, Tools.Messages.OpenProcess);
            }

            // A reload runs last, after any replace or locate.
            if (result.ReRead)
                await Reset();

            return true;
        }

        protected override async Task Reset()
        {
            // Clears the change flag and announces the reset before reloading, without fetching
            // the tab icons again.
            ProcessesHasChanges = false;
            MessagingCenter.Send(this, Tools.Messages.ResetProcesses + Type);
            await LoadDocuments(false);
        }

        protected override Task<IEnumerable<ProcessViewModel>> LoadPrevious(DateTime value) => load(value, ProcessViewModel.Direction.BackWard);

        protected override Task<IEnumerable<ProcessViewModel>> LoadNext(DateTime value) => load(value, ProcessViewModel.Direction.Forward);

        /// <summary>
        /// Search messages go out without a type suffix, unlike the scroll and cellar messages.
        /// </summary>
        protected override void SendSearchMessage(string message) => MessagingCenter.Send(this, message);

        protected override void SendDirectionScroll(ProcessViewModel element) => MessagingCenter.Send(this, Tools.Messages.ProcessesDirectionScroll + Type, element);

        protected override void SendReReadCellar() => MessagingCenter.Send(this, Tools.Messages.ReReadCellar + Type);

        private async Task<IEnumerable<ProcessViewModel>> load(DateTime key, ProcessViewModel.Direction direction)
        {
            // The local documents come all at once, into an empty list.
            if (!ApplicationBase.IsConstrainedNetworkReachable)
            {
                HasMoreData = false;
                // HasMoreData false stops further paging. Once rows exist, null adds nothing more,
                // so the local documents are read only once.
                return Elements.Any() ? null : DocumentRealmRepository.Instance.RetrieveDocuments(Type).Select(p => createRow(p, null)).ToList();
            }

            var result = await WebRequestsService.GetDocumentsList(new ProcessRetrieveParams
            {
                ProcessTypeCode = Type,
                Query = SearchText,
                SearchDateTime = key,
                Direction = (int)direction,
                AdditionalFilter = AdditionalFilter
            });

            if (Failed(result))
                return null;

            // Only backward pages update HasMoreData; forward pages leave it as it was.
            if (direction == ProcessViewModel.Direction.BackWard)
                HasMoreData = result.HasMoreData;

            SetRowsLoaded(result.ShowLoadQuantity, result.LoadTitle, result.TotalProcessCount, result.RemainProcessCount);
            // The documents scanned offline lead the first page until they are synced.
            var local = Elements.Any() ? new List<Process>() : DocumentRealmRepository.Instance.RetrieveDocumentsForSync(Type);
            // A null server list counts as empty, and on the first page the unsynced local
            // documents come first.
            return local.Concat(result.ProcessesList ?? new List<Process>()).Select(p => createRow(p, result.ProcessesProperties)).ToList();
        }

        private ProcessViewModel createRow(Process process, Dictionary<string, List<ContentField>> processesProperties)
        {
            var row = new ProcessViewModel(process, ProcessProperties)
            {
                ProcessItemProperties = ProcessItemProperties,
                ShowMultiChoiceButton = ShowMultiChoiceButtons,
                OpenType = OpenType
            };

            // Left unset when no icons were fetched.
            if (_tabImages != null)
                row.TabImages = _tabImages;

            // Fields given for one document replace its type's fields under the same key.
            if (process.Id != null && processesProperties != null && processesProperties.TryGetValue(process.Id, out var fields))
            {
                // The key is the upper-cased alias when there is one, otherwise the upper-cased
                // code.
                foreach (var field in fields)
                    row.ContentFields[string.IsNullOrEmpty(field.FieldsAlias) ? field.Code.ToUpper() : field.FieldsAlias.ToUpper()] = field;
            }

            return row;
        }
    }
}

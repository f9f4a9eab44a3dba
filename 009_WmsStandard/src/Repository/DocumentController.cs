/*
 * Sends locally stored documents and items that are not yet synchronized to the server, one at a
 * time, and reports the result in a single alert. Both sync methods follow the same path. They
 * stop with a toast if the network is unreachable, read the pending records from the Realm
 * repositories, and call WebRequestsService for each record. A success is recorded locally, while
 * each failure's QR code is collected into one message. The controller keeps no state of its own
 * beyond its lazily created instance.
 */
using Acr.UserDialogs;
using Common.CoreStandard;
using System.Text;
using WmsStandard.Model;
using WmsStandard.Resources;

namespace WmsStandard.Repository
{
    public class DocumentController
    {
        #region Singleton
        
        private static DocumentController _instance;
        
        #endregion

        #region Public
        
        public static DocumentController Instance => _instance ?? (_instance = new DocumentController());
        
        /// <summary>
        /// Synchronizing outstanding documents.
        /// </summary>
        public async void SyncProcess(string type)
        {
            // Because the method is async void, callers cannot await it or catch its exceptions,
            // and outcomes surface only through dialogs.
            if (!ApplicationBase.IsConstrainedNetworkReachable)
            {
                UserDialogs.Instance.Toast(WmsResources.NeedConnection);
                return;
            }
            
            var documentsRealmRepository = DocumentRealmRepository.Instance;

            var documentsForSync = documentsRealmRepository.RetrieveDocumentsForSync(type);

            var message = new StringBuilder();

            foreach (var localDocument in documentsForSync)
            {
                // Each request is awaited before the next one starts, so the alert appears only
                // after every pending document has been tried.
                var requestResult = await WebRequestsService.DocumentScanQr(
                    localDocument,
                    localDocument.QrCode);

                if (requestResult.Success)
                {
                    // A synced document is kept locally: the flag is set and the record is
                    // upserted, so RetrieveDocumentsForSync leaves it out next time.
                    localDocument.IsSync = true;
                    documentsRealmRepository.UpdateDocument(localDocument);
                }
                else
                {
                    // The error header is written once, before the first failure. For example, two
                    // failures produce the header followed by two "QR:" lines.
                    if (message.Length == 0)
                    {
                        message.AppendLine(WmsResources.ErrorDataSynchronization);
                    }

                    message.AppendLine($"QR: {localDocument.QrCode}");
                }
            }

            // An empty buffer means no request failed, which includes the case where nothing was
            // pending, so the success text is shown.
            if (message.Length == 0)
            {
                message.Append(WmsResources.SynchronizationSuccessfully);
            }

            UserDialogs.Instance.Alert(message.ToString());
        }

        /// <summary>
        /// Synchronizing outstanding items.
        /// </summary>
        public async void SyncItems(string documentId, string itemType)
        {
            if (!ApplicationBase.IsConstrainedNetworkReachable)
            {
                UserDialogs.Instance.Toast(WmsResources.NeedConnection);
                return;
            }

            var itemRealmRepository = ItemRealmRepository.Instance;

            var itemsForSync = itemRealmRepository.RetrieveItemsForSync(documentId, itemType);

            var message = new StringBuilder();

            foreach (var localItem in itemsForSync)
            {
                var document = new Process
                {
                    Type = localItem.ProcessType,
                    Id = documentId
                };

                Item item;

                // An item with a parent is sent as a reference to that parent by id and type.
                // Otherwise a new item with Id "0" is sent, carrying the scanned QR code and
                // content.
                if (!string.IsNullOrWhiteSpace(localItem.ParentItemId))
                {
                    item = new Item
                    {
                        Id = localItem.ParentItemId,
                        Type = localItem.ParentItemType,
                        DocumentId = documentId
                    };
                }
                else
                {
                    item = new Item
                    {
                        Id = "0",
                        Type = localItem.Type,
                        DocumentId = documentId,
                        QrCode = localItem.QrCode,
                        Content = localItem.Content
                    };
                }
                
                var requestResult = await WebRequestsService.DocumentPositionsScanQr(
                    document,
                    item,
                    localItem.Type,
                    localItem.QrCode,
                    null,
                    document.Type);
                
                if (requestResult.Success)
                {
                    // Unlike documents, synced items are removed from local storage instead of
                    // being flagged.
                    itemRealmRepository.DeleteItem(localItem);
                }
                else
                {
                    if (message.Length == 0)
                    {
                        message.AppendLine(WmsResources.ErrorDataSynchronization);
                    }

                    message.AppendLine($"QR: {localItem.QrCode}");
                    // For items, the server's error text follows each QR line.
                    message.AppendLine(requestResult.ErrorMessage);
                }
            }

            if (message.Length == 0)
            {
                message.Append(WmsResources.SynchronizationSuccessfully);
            }

            UserDialogs.Instance.Alert(message.ToString());
        }
        
        #endregion
    }
}

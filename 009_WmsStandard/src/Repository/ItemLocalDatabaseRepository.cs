using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard.Interfaces;
using WmsStandard.Model;
using WmsStandard.Resources;

namespace WmsStandard.Repository
{
    /// <summary>
    /// Keeps document positions in the local database, keyed as "DocumentId-Type-QrCode".
    /// </summary>
    public class ItemLocalDatabaseRepository : LocalDatabaseRepositoryBase<LocalDatabaseItem, string>
    {
        #region Singleton
        
        private ItemLocalDatabaseRepository()
        {
        }

        private static ItemLocalDatabaseRepository _instance;
        
        public static ItemLocalDatabaseRepository Instance => _instance ?? (_instance = new ItemLocalDatabaseRepository());
        
        #endregion    
        
        /// <summary>
        /// Get a list of items by id document and type items.
        /// </summary>
        /// <param name="documentId"> Id Document for find items. </param>
        /// <param name="typeItem"> Type for find items.</param>
        /// <returns> A list of items. </returns>
        public List<Item> RetrieveItems(string documentId, string typeItem)
        {
            // The type is read from the nested Item, not from a row column.
            var query = Retrieve().Where(item => item.DocumentId == documentId &&
                                                    item.Item.Type == typeItem);

            return ToItemList(query);
        }
        
        /// <summary>
        /// Get items awaiting synchronization.
        /// </summary>
        /// <param name="documentId"> Id Document for find items. </param>
        /// <param name="typeItem"> Type for find items.</param>
        /// <returns> A list of items. </returns>
        public List<Item> RetrieveItemsForSync(string documentId, string typeItem)
        {
            // Returns only unsent positions of this document and type, and an empty list when
            // there are none.
            var result = Retrieve()
                .Where(item => !item.IsSync && 
                                item.DocumentId == documentId &&
                               item.Item.Type == typeItem);

            return ToItemList(result);
        }

        /// <summary>
        /// Save a item in the database.
        /// </summary>
        /// <param name="item"> Item for saving. </param>
        /// <returns> TRUE - item is saved. </returns>
        public bool SaveItem(Item item)
        {
            // A code is rejected only when it repeats within the same document and type. The same
            // code in another document or type is accepted, matching the key.
            var localDatabaseProcessPositions = 
                Retrieve().Where(processPosition => processPosition.QrCode == item.QrCode &&
                                                        processPosition.DocumentId == item.DocumentId &&
                                                        processPosition.Item.Type == item.Type).ToList();

            if (localDatabaseProcessPositions.Count != 0)
            {
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }

            // InsertRecord returns the number of rows written. On failure the document error text
            // is reused.
            var result = InsertRecord(ToLocalDatabaseItem(item)) > 0;

            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            }

            return result;
        }

        /// <summary>
        /// Update item in database.
        /// </summary>
        /// <param name="item"> Item for update. </param>
        /// <returns> TRUE - item is updated. </returns>
        public bool UpdateItem(Item item)
        {
            // Shows a toast on every call; the success text is the one used for documents.
            var result = UpdateRecord(ToLocalDatabaseItem(item));

            if (result > 0)
            {
                UserDialogs.Instance.Toast(WmsResources.DocumentSuccessfullySaved);
                return true;
            }

            UserDialogs.Instance.Toast(WmsResources.ErrorSaving);
            return false;
        }

        /// <summary>
        /// Update item in database without messages.
        /// </summary>
        /// <param name="item"> Item for update. </param>
        public void UpdateWithoutMessages(Item item)
        {
            // The result is not checked and no toast is shown.
            Update(ToLocalDatabaseItem(item));
        }
        
        /// <summary>
        /// Get item ready for dump in database.
        /// </summary>
        /// <param name="items"> Item. </param>
        /// <returns> Item converted to single value item for dump in database. </returns>
        private IEnumerable<LocalDatabaseItem> ToLocalDatabaseItems(List<Item> items)
        {
            // The key has to match the format rebuilt in DeleteItem. For example, DocumentId "7",
            // Type "box" and QrCode "42" give "7-box-42".
            return items.Select(processPosition => new LocalDatabaseItem
            {
                DocumentId = processPosition.DocumentId,
                QrCode = processPosition.QrCode,
                DateAdd = processPosition.TimeStamp,
                IsSync = processPosition.IsSync,
                Item = processPosition,
                LocalDatabaseKey = $"{processPosition.DocumentId}-{processPosition.Type}-{processPosition.QrCode}"
            });
        }
        
        /// <summary>
        /// Get item ready for dump in database.
        /// </summary>
        /// <param name="item"> Item. </param>
        /// <returns> Item converted to single value item for dump in database. </returns>
        private LocalDatabaseItem ToLocalDatabaseItem(Item item)
        {
            return ToLocalDatabaseItems(new List<Item> {item}).First();
        }

        /// <summary>
        /// Delete item from database.
        /// </summary>
        /// <param name="item"> Item for deletion. </param>
        /// <returns> TRUE - item is deleted. </returns>
        public bool DeleteItem(Item item)
        {
            // Must stay identical to the key built in ToLocalDatabaseItems, or deletes find
            // nothing.
            var key = $"{item.DocumentId}-{item.Type}-{item.QrCode}";
            
            bool result = (DeleteRecordByKey(key) > 0);
            
            if (!result)
            {
                // Reuses the document delete-failure text for items.
                UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
            }
            
            return result;
        }
        
        /// <summary>
        /// Convert item to the normal form (not single line).
        /// </summary>
        /// <param name="result"> Document for converting. </param>
        /// <returns> Document converted to normal form. </returns>
        private static List<Item> ToItemList(IEnumerable<LocalDatabaseItem> result)
        {
            return result.Select(item => item.Item).ToList();
        }
    }
}

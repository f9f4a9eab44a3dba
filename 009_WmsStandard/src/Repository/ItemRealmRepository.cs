/*
 * Stores scanned items in a Realm database and reads them back, keyed by document id, item type
 * and QR code. Reads filter stored records and return the Item object each one holds. Saves
 * convert an Item into a record first, and failures or duplicate scans are reported to the user as
 * toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard.Repository;
using Realms;
using WmsStandard.Model;
using WmsStandard.Resources;

namespace WmsStandard.Repository
{
    public class ItemRealmRepository : RealmRepositoryBase
    {
        private static ItemRealmRepository _instance;

        /// <summary>
        /// Created on first access and reused afterwards, so all callers share one repository.
        /// </summary>
        public static ItemRealmRepository Instance => _instance ?? (_instance = new ItemRealmRepository());

        public List<Item> RetrieveItems(string documentId, string typeItem)
        {
            TryRetrieve<RealmItem>(item => item.DocumentId == documentId && item.Type == typeItem, out var result);
            return toItemList(result);
        }

        public List<Item> RetrieveItemsForSync(string documentId, string typeItem)
        {
            // Only records whose IsSync flag is false are returned.
            TryRetrieve<RealmItem>(item => !item.IsSync && item.DocumentId == documentId && item.Type == typeItem, out var result);
            return toItemList(result);
        }

        public bool SaveItem(Item item)
        {
            // Any stored record with the same QR code, document and type makes the scan a
            // duplicate, and the method returns false without writing. If the lookup or the write
            // fails, an error toast is shown instead.
            if (TryRetrieve<RealmItem>(processPosition => processPosition.QrCode == item.QrCode && processPosition.DocumentId == item.DocumentId && processPosition.Type ==item.Type, out var itemReal))
            {
                if (itemReal.Count != 0)
                {
                    UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                    return false;
                }

                if (Write(() => { Realm.Add(toRealmItem(item)); }))
                {
                    return true;
                }
            }

            UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            return false;
        }

        public bool UpdateItem(Item item)
        {
            // Passing true asks Realm to overwrite a stored object with the same primary key
            // instead of adding a second one.
            return Write(() => { Realm.Add(toRealmItem(item), true); });
        }

        public bool DeleteItem(Item item)
        {
            // This must match the key built in toRealmItems; document "D1", type "in" and QR "X9"
            // give "D1-in-X9".
            var key = item.DocumentId + "-" + item.Type + "-" + item.QrCode;
            if (!Find<RealmItem>(key, out var itemRealm)) return false;
            
            return Delete(itemRealm);
        }

        private static List<Item> toItemList(IEnumerable<RealmItem> result) => result.Select(item => item.Item).ToList(); 
                  
        /// <summary>
        /// DateAdd is the same instant as TimeStamp, expressed with the local offset.
        /// </summary>
        private IEnumerable<RealmItem> toRealmItems(List<Item> items) => items.Select(processPosition => new RealmItem
        {
            DocumentId = processPosition.DocumentId,
            Type = processPosition.Type,
            QrCode = processPosition.QrCode,
            DateAdd = new DateTimeOffset(processPosition.TimeStamp.ToUniversalTime()).ToLocalTime(),
            IsSync = processPosition.IsSync,
            Item = processPosition,
            LocalDatabaseKey = processPosition.DocumentId + "-" + processPosition.Type + "-" + processPosition.QrCode
        });

        /// <summary>
        /// Reuses the list conversion so single saves get the same fields and key.
        /// </summary>
        private RealmItem toRealmItem(Item item) => toRealmItems(new List<Item> { item }).First();
    }
}

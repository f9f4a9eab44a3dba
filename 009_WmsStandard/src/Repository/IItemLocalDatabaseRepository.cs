/*
 * Contract for persisting Item records with string keys, querying them by document id and saving
 * or updating one item or a whole list.
 */
using System.Collections.Generic;
using Common.CoreStandard.Interfaces;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    public interface IItemLocalDatabaseRepository : ILocalDatabaseRepository<Item,string>
    {
        List<Item> RetrieveItems(string documentId);
        List<Item> RetrieveItemsForSync(string documentId);
        void SaveItem(Item item);
        void SaveAllItems(List<Item> item);
        void UpdateItem(Item item);
        void UpdateAllItems(List<Item> item);
    }
}

/*
 * Contract for syncing processes by type and items by document and type.
 */
namespace WmsStandard.Repository
{
    public interface IDocumentController
    {
        void SyncProcess(string processType);
        void SyncItems(string documentId, string itemType);
    }
}

using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Common.CoreStandard.Interfaces;
using WmsStandard.Model;
using WmsStandard.Resources;

namespace WmsStandard.Repository
{
    /// <summary>
    /// Keeps process documents in the local database, one row per document, keyed as "Type-QrCode".
    /// </summary>
    public class DocumentLocalDatabaseRepository : LocalDatabaseRepositoryBase<LocalDatabaseProcess, string>
    {
        #region Singleton
        
        /// <summary>
        /// Private, so the only instance is the one from Instance.
        /// </summary>
        private DocumentLocalDatabaseRepository()
        {
        }

        private static DocumentLocalDatabaseRepository _instance;
        
        public static DocumentLocalDatabaseRepository Instance => _instance ?? (_instance = new DocumentLocalDatabaseRepository());
        
        #endregion    
        
        /// <summary>
        /// Get a list of process documents by process type.
        /// </summary>
        /// <param name="processType"> Type of the process document. </param>
        /// <returns> A list of process documents. </returns>
        public List<Process> RetrieveDocuments(string processType)
        {
            // Returns an empty list when no document of this type is stored.
            var result = Retrieve().Where(document => document.Type == processType);

            return ToProcessList(result);
        }

        /// <summary>
        /// Get documents awaiting synchronization for this progress documents type.
        /// </summary>
        /// <param name="processType"> Type of process document. </param>
        /// <returns> A list of process documents. </returns>
        public List<Process> RetrieveDocumentsForSync(string processType)
        {
            var result = Retrieve()
                .Where(document => document.Type == processType && !document.IsSync);

            return ToProcessList(result);
        }

        /// <summary>
        /// Save a document in the database.
        /// </summary>
        /// <param name="process"> Document for saving. </param>
        /// <returns> TRUE - document is saved. </returns>
        public bool SaveDocument(Process process)
        {
            // A code already stored under the same type is rejected, because it would produce the
            // same key. The same code under another type is accepted.
            var localDatabaseProcesses = Retrieve()
                .Where(document => document.Type == process.Type && document.QrCode == process.QrCode).ToList();

            if (localDatabaseProcesses.Count != 0)
            {
                UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                return false;
            }

            // InsertRecord returns the number of rows written, so zero means nothing was stored.
            var result = InsertRecord(ToLocalDatabaseProcess(process)) > 0;

            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            }

            return result;
        }

        /// <summary>
        /// Update document in database.
        /// </summary>
        /// <param name="process"> Document for update. </param>
        public bool UpdateDocument(Process process)
        {
            // Shows a toast on every call, whether it succeeds or fails.
            var result = UpdateRecord(ToLocalDatabaseProcess(process));

            if (result > 0)
            {
                UserDialogs.Instance.Toast(WmsResources.DocumentSuccessfullySaved);
                return true;
            }

            UserDialogs.Instance.Toast(WmsResources.ErrorSaving);
            return false;
        }

        /// <summary>
        /// Update document in database without messages.
        /// </summary>
        /// <param name="process"> Document for update. </param>
        public void UpdateWithoutMessages(Process process)
        {
            // The result is not checked and no toast is shown, so a failed update goes unnoticed
            // here.
            Update(ToLocalDatabaseProcess(process));
        }
        
        /// <summary>
        /// Get document ready for dump in database.
        /// </summary>
        /// <param name="processes"> Process documents. </param>
        /// <returns> Document converted to single value document for dump in database. </returns>
        private IEnumerable<LocalDatabaseProcess> ToLocalDatabaseProcesses(List<Process> processes)
        {
            // The key has to match the format rebuilt in DeleteDocument. For example, Type "IN"
            // with QrCode "123" gives "IN-123". DateAdd copies TimeStamp unchanged.
            return processes.Select(process => new LocalDatabaseProcess
            {
                Type = process.Type,
                QrCode = process.QrCode,
                DateAdd = process.TimeStamp,
                IsSync = process.IsSync,
                Process = process,
                LocalDatabaseKey = $"{process.Type}-{process.QrCode}"
            });
        }

        /// <summary>
        /// Get document ready for dump in database.
        /// </summary>
        /// <param name="process"> Process document. </param>
        /// <returns> Document converted to single value document for dump in database. </returns>
        private LocalDatabaseProcess ToLocalDatabaseProcess(Process process)
        {
            // Wraps the single document in a list so the same mapping is reused.
            return ToLocalDatabaseProcesses(new List<Process> {process}).First();
        }

        /// <summary>
        /// Delete document from database.
        /// </summary>
        /// <param name="process"> Document for delete. </param>
        /// <returns> TRUE - document is deleted. </returns>
        public bool DeleteDocument(Process process)
        {
            // Must stay identical to the key built in ToLocalDatabaseProcesses, or deletes find
            // nothing.
            var key = $"{process.Type}-{process.QrCode}";
            
            bool result = (DeleteRecordByKey(key) > 0);
            
            if (!result)
            {
                UserDialogs.Instance.Toast(WmsResources.FailedDeleteDocument);
            }
            
            return result;
        }
        
        /// <summary>
        /// Convert document to the normal form (not single line).
        /// </summary>
        /// <param name="result"> Document for converting. </param>
        /// <returns> Document converted to normal form. </returns>
        private static List<Process> ToProcessList(IEnumerable<LocalDatabaseProcess> result)
        {
            // Hands back the Process objects stored inside the rows.
            return result.Select(document => document.Process).ToList();
        }
    }
}

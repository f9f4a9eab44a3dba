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
    /// <summary>
    /// Realm store for process documents, keyed as "Type-QrCode". It also caches the process types
    /// for each application and server pair.
    /// </summary>
    public class DocumentRealmRepository : RealmRepositoryBase
    {
        #region Singleton
        
        private static DocumentRealmRepository _instance;
        
        public static DocumentRealmRepository Instance => _instance ?? (_instance = new DocumentRealmRepository());

        #endregion
        
        /// <summary>
        /// Get a list of process documents by process type.
        /// </summary>
        /// <param name="processType"> Type of the process document. </param>
        /// <returns> A list of process documents. </returns>
        public List<Process> RetrieveDocuments(string processType)
        {
            TryRetrieve(proc => proc.Type == processType, out List<RealmProcess> result);

            return toProcessList(result);
        }

        /// <summary>
        /// Get documents awaiting synchronization for this progress documents type.
        /// </summary>
        /// <param name="processType"> Type of process document. </param>
        /// <returns> A list of process documents. </returns>
        public List<Process> RetrieveDocumentsForSync(string processType)
        {
            TryRetrieve(document => document.Type == processType && !document.IsSync, out List<RealmProcess> result);

            return toProcessList(result);
        }

        /// <summary>
        /// Save a document in the database.
        /// </summary>
        /// <param name="process"> Document for saving. </param>
        /// <returns> TRUE - document is saved. </returns>
        public bool SaveDocument(Process process)
        {
            // Saving happens only when the lookup succeeded. A failed lookup falls through to the
            // same error toast as a failed write.
            if (TryRetrieve(document => document.Type == process.Type &&
                                        document.QrCode == process.QrCode, out List<RealmProcess> result))
            {
                // A code already stored under the same type is rejected. The same code under
                // another type is accepted.
                if (result.Count != 0)
                {
                    UserDialogs.Instance.Toast(WmsResources.BarcodeWasScannedEarlier);
                    return false;
                }

                // Added without the update flag, inside a write transaction. If Write reports
                // failure, the error toast below is shown.
                if (Write(() => Realm.Add(toRealmProcess(process))))
                {
                    return true;
                }
            }

            UserDialogs.Instance.Toast(WmsResources.ErrorSavingDocument);
            return false;
        }

        /// <summary>
        /// Update document in database.
        /// </summary>
        /// <param name="process"> Document for update. </param>
        public bool UpdateDocument(Process process)
        {
            // With update set, an object with the same primary key is overwritten instead of
            // rejected. No toast is shown either way.
            return Write(() => Realm.Add(toRealmProcess(process), true));
        }

        /// <summary>
        /// Delete document from database.
        /// </summary>
        /// <param name="process"> Document for delete. </param>
        /// <returns> TRUE - document is deleted. </returns>
        public bool DeleteDocument(Process process)
        {
            // Must stay identical to the key built in toRealmProcesses.
            var key = $"{process.Type}-{process.QrCode}";

            // A missing document returns false without a toast, unlike the local database
            // repository.
            if (!Find<RealmProcess>(key, out RealmProcess byKey))
            {
                return false;
            }

            return Delete(byKey);
        }

        /// <summary>
        /// Convert document to the normal form (not single line).
        /// </summary>
        /// <param name="result"> Document for converting. </param>
        /// <returns> Document converted to normal form. </returns>
        private static List<Process> toProcessList(IEnumerable<RealmProcess> result)
        {
            return result.Select(document => document.Process).ToList();
        }

        /// <summary>
        /// Get document ready for dump in database.
        /// </summary>
        /// <param name="processes"> Process documents. </param>
        /// <returns> Document converted to single value document for dump in database. </returns>
        private IEnumerable<RealmProcess> toRealmProcesses(List<Process> processes)
        {
            return processes.Select(process => new RealmProcess
            {
                Type = process.Type,
                QrCode = process.QrCode,
                DateAdd = new DateTimeOffset(process.TimeStamp.ToUniversalTime()).ToLocalTime(),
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
        private RealmProcess toRealmProcess(Process process)
        {
            return toRealmProcesses(new List<Process> {process}).First();
        }

        /// <summary>
        /// Returns an empty list when nothing is stored for this application and server. The key is
        /// appId, a dash, then the URL; for example "A" and "U" give "A-U".
        /// </summary>
        public List<ProcessType> RetrieveProcessTypes(string appId, string webServerUrl)
        {
            //Build unique key for server and application.
            var key = $"{appId}-{webServerUrl}";

            //Load Process types for server and application.
            if (!Find(key, out RealmProcessTypes processTypes))
            {
                return new List<ProcessType>();
            }

            return toListProcessTypes(processTypes);
        }

        public bool SaveProcessTypes(
            List<ProcessType> processTypes,
            string webServerUrl,
            string appId)
        {
            return Write(() =>
            {
                // Built inside the write transaction with the same key format that
                // RetrieveProcessTypes uses.
                var realmProcessTypes = new RealmProcessTypes
                {
                    WebServiceUrl = webServerUrl,
                    AppId = appId,
                    Key = $"{appId}-{webServerUrl}"
                };
                
                // With a null list nothing is added, so any types stored earlier under this key
                // stay unchanged.
                if (processTypes == null)
                {
                    return;
                }

                foreach (var processType in processTypes)
                {
                    realmProcessTypes.ProcessTypes.Add
                    (
                        new RealmProcessType
                        {
                            Id = processType.Id,
                            Name = processType.Name,
                            ProcessType = processType
                        }
                    );
                }
                
                // The update flag replaces the whole stored set for this key rather than merging
                // it.
                Realm.Add(realmProcessTypes,true);
            });
        }
        
        private List<ProcessType> toListProcessTypes(RealmProcessTypes processTypes)
        {
            // Hands back the ProcessType objects kept in each entry.
            return processTypes.ProcessTypes.Select(type => type.ProcessType).ToList();
        }
    }
}

/*
 * Contract for persisting Process records on top of the generic string-keyed
 * ILocalDatabaseRepository, adding queries by process type and saves and updates of one record or
 * a whole list.
 */
using System.Collections.Generic;
using Common.CoreStandard.Interfaces;
using WmsStandard.Model;

namespace WmsStandard.Repository
{
    public interface IDocumentLocalDatabaseRepository : ILocalDatabaseRepository<Process,string>
    {
        List<Process> RetrieveDocuments(string processType);
        /// <summary>
        /// Declared separately from RetrieveDocuments with the same parameter; this interface does
        /// not define which records qualify.
        /// </summary>
        List<Process> RetrieveDocumentsForSync(string processType);
        void SaveDocument(Process process);
        void SaveAllDocuments(List<Process> process);
        void UpdateDocument(Process process);
        void UpdateAllDocuments(List<Process> process);
    }
}

/*
 * Reads every Case from the local Realm database, keeps only those in the folder held by the
 * shared CaseFilter singleton, and returns them as an observable collection.
 */
using Common.CoreStandard.Tools;
using SmartManager.Model;
using SmartManager.Tools;
using Syncfusion.DataSource.Extensions;
using System.Collections.ObjectModel;
using System.Linq;

namespace SmartManager.Helpers
{
    public class CaseHelper
    {
        public ObservableCollection<Case> GetSavedCases()
        {
            var db = RealmHelper.GetInstance();
            var filter = CaseFilter.GetInstance();
            var cases = db.All<Case>();
            // The folder code "0" skips filtering, so all cases are returned.
            var savedCases = filter.Folder == "0" ? cases : cases.Where(c => c.FolderCode == filter.Folder);
            return savedCases.ToObservableCollection();
        }
    }
}

/*
 * Reads every Analytics record from the local Realm database, narrows it by the folder chosen in
 * the shared AnalyticsFilter singleton, and returns the result as an observable collection for
 * binding.
 */
using Common.CoreStandard.Tools;
using SmartManager.Model;
using SmartManager.Tools;
using Syncfusion.DataSource.Extensions;
using System.Collections.ObjectModel;
using System.Linq;

namespace SmartManager.Helpers
{
    public class AnalyticsHelper
    {
        public ObservableCollection<Analytics> GetSavedAnalytics()
        {
            var db = RealmHelper.GetInstance();
            var filter = AnalyticsFilter.GetInstance();
            var cases = db.All<Analytics>();
            // A folder code of "0" means no filtering, so every record is returned.
            var savedAnalytics = filter.Folder == "0" ? cases : cases.Where(c => c.FolderCode == filter.Folder);
            return savedAnalytics.ToObservableCollection();
        }
    }
}

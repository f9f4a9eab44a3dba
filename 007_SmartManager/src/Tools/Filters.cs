/*
 * Holds the current list filters for the analytics, case and document screens as lazily created
 * singletons, so every caller of GetInstance sees and edits the same object. Each instance reads
 * its starting folder from Settings on first access only. Later changes to Settings do not reach
 * an existing instance, and changes to the instance are not written back here. The private
 * constructors make GetInstance the only way to obtain one.
 */
using System;

using SmartManager.Helpers;

namespace SmartManager.Tools
{
    public class AnalyticsFilter
    {
        public string Folder { get; set; }

        private static AnalyticsFilter _instance;

        private AnalyticsFilter()
        {
        }

        public static AnalyticsFilter GetInstance()
        {
            // The ?? pattern creates the instance on the first call and returns the stored one
            // after that; it does no locking.
            return _instance ?? (_instance = new AnalyticsFilter
            {
                Folder = Settings.CurrentAnalyticsFolder
            });
        }
    }

    public class CaseFilter
    {
        public enum StatusItem
        {
            Active,
            Done
        }

        public StatusItem Status { get; set; }
        public string Folder { get; set; }

        private static CaseFilter _instance;

        private CaseFilter()
        {
        }

        public static CaseFilter GetInstance()
        {
            // Cases start filtered to active ones in the saved case folder.
            return _instance ?? (_instance = new CaseFilter
            {
                Status = StatusItem.Active,
                Folder = Settings.CurrentCaseFolder
            });
        }
    }


    public class DocumentFilter
    {
        public enum StatusItem
        {
            Active,
            Done
        }

        public enum ControlItem
        {
            My,
            OnControl,
            Subordinates,
            FromMe,
            Favorites
        }

        public StatusItem Status { get; set; }

        public bool HelperExec { get; set; }

        public ControlItem InControl { get; set; }

        public string Folder { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public int Count { get; set; }

        public int AllUnreadedCount { get; set; }

        private static DocumentFilter _instance;

        private DocumentFilter()
        {
        }

        public static DocumentFilter GetInstance()
        {
            // Documents start as active items under My control in the saved folder. They have a
            // fixed early start date, DateTo left at DateTime.MinValue, and both counters at zero.
            return _instance ?? (_instance = new DocumentFilter
            {
                Status = StatusItem.Active,
                InControl = ControlItem.My,
                Folder = Settings.CurrentFolder,
                DateFrom = new DateTime(1970, 1, 2),
                DateTo = DateTime.MinValue,
                Count = 0,
                AllUnreadedCount = 0
            });
        }
    }
}

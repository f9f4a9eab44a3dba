using System;
using Xamarin.Forms;

namespace SmartManager.Controls
{
    /// <summary>
    /// The task list; a platform renderer sets UpdateView to force a re-layout after an item changes.
    /// </summary>
    public class TasksListView : ListView
    {
        public Action UpdateView { get; set; }
    }

    /// <summary>
    /// The comment and subtask list, with the same UpdateView hook.
    /// </summary>
    public class ListViewEx : ListView
    {
        public Action UpdateView { get; set; }
    }
}

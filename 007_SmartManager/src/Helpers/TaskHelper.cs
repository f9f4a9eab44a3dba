using System.Collections.Generic;
using System.Linq;
using Common.CoreStandard.Model;
using Common.CoreStandard.Tools;
using SmartManager.Model;
using SmartManager.ViewModel;

namespace SmartManager.Helpers
{
    public class TaskHelper
    {
        /// <summary>
        /// Groups subtasks by the user who set them (the declarer, else the one who added them): a header per group, then
        /// its rows, the last marked IsLast.
        /// </summary>
        public static IEnumerable<DetailViewModel> GetSubtasksVMs(IList<TaskInfo> tasks, ObservableCollectionFast<User> allUsers)
        {
            var models = new List<DetailViewModel>();
            foreach (var group in tasks.GroupBy(t => string.IsNullOrEmpty(t.DeclarerId) ? t.AddedId : t.DeclarerId))
            {
                var rows = group.Select(t => new SubtaskViewModel(t, allUsers)).ToList();
                rows[rows.Count - 1].IsLast = true;
                models.Add(new SubtaskGroupViewModel(group.Key));
                models.AddRange(rows);
            }
            return models;
        }
    }
}

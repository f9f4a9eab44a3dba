/*
 * Holds one subtask for display. It is built either from an existing task view model or from a
 * stored TaskInfo plus the list of all users. Both constructors fill Executors with the performer
 * first, tagged EXECUTOR, and then the co-executors, tagged COEXECUTOR. The list therefore merges
 * Performer and CoExecutors in that order.
 */
namespace SmartManager.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Common.CoreStandard.Model;
    using Common.CoreStandard.Tools;
    using Model;

    public class SubtaskViewModel : TaskViewModelBase
    {
        /// <summary>
        /// Copies the properties handled by the base copy constructor, then builds Executors from
        /// the copied Performer and CoExecutors. AllInfo and Descript are not read from anywhere,
        /// so they stay null.
        /// </summary>
        public SubtaskViewModel(TaskViewModelBase baseVM) :
            base(baseVM)
        {
            if (Performer != null)
                Executors.Add(new Executor(Performer) { Role = "EXECUTOR" });

            foreach (var user in CoExecutors)
                Executors.Add(new Executor(user) { Role = "COEXECUTOR" });
        }

        /// <summary>
        /// Resolves people by matching ids against allUsers, and any id with no match is skipped. A
        /// missing performer leaves Performer null and Executors without an EXECUTOR entry.
        /// </summary>
        public SubtaskViewModel(TaskInfo taskInfo, ObservableCollectionFast<User> allUsers)
        {
            AllInfo = taskInfo;
            HasSignature = taskInfo.HasSignature;
            Id = taskInfo.Id;
            Declarer = taskInfo.Declarer;
            Performer = allUsers.FirstOrDefault(u => u.Id == taskInfo.PerformerId);
            if (Performer != null)
                Executors.Add(new Executor(Performer) { Role = "EXECUTOR" });
            ResolutionText = taskInfo.Name;
            Descript = taskInfo.Descript;
            // A MinValue offset is treated as no planned date and becomes DateTime.MinValue
            // instead of being converted to local time.
            DatePlan = taskInfo.DatePlanOffset != DateTimeOffset.MinValue ? taskInfo.DatePlanOffset.LocalDateTime : DateTime.MinValue;
            NeedApprove = taskInfo.NeedApprove;
            Status = taskInfo.Status;
            Role = taskInfo.Role;

            if (taskInfo.Participants != null)
            {
                // Only COEXECUTOR and OBSERVER participants are used. A co-executor goes into both
                // CoExecutors and Executors, an observer goes only into Observers, and any other
                // role is ignored.
                foreach (var p in taskInfo.Participants)
                {
                    if (p.Role == "COEXECUTOR")
                    {
                        var co = allUsers.FirstOrDefault(u => u.Id == p.UserId);
                        if (co != null)
                        {
                            CoExecutors.Add(co);
                            Executors.Add(new Executor(co) { Role = p.Role });
                        }
                    }
                    if (p.Role == "OBSERVER")
                    {
                        var obs = allUsers.FirstOrDefault(u => u.Id == p.UserId);
                        if (obs != null)
                            Observers.Add(obs);
                    }
                }
            }
        }

        private TaskInfo _allInfo;
        public TaskInfo AllInfo
        {
            get => _allInfo;
            set => SetPropertyChanged(ref _allInfo, value);
        }

        private string _descript;
        public string Descript
        {
            get => _descript;
            set => SetPropertyChanged(ref _descript, value);
        }

        private ObservableCollection<Executor> _executors = new ObservableCollection<Executor>();
        public ObservableCollection<Executor> Executors
        {
            get => _executors;
            set => SetPropertyChanged(ref _executors, value);
        }

        private bool _isLast;
        public bool IsLast
        {
            get => _isLast;
            set => SetPropertyChanged(ref _isLast, value);
        }
    }
}

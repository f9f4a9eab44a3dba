/*
 * ISourceKey that names a task by integer ID. ToDictionary yields TYPE "TASK" plus ID, matching
 * the shape of CaseKey.
 */
using SmartManager.Interfaces;
using System.Collections.Generic;

namespace SmartManager.Model.TaskKey
{
    public class TaskKey : ISourceKey
    {
        public TaskKey(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"TYPE", "TASK" },
                {"ID", Id }
            };
        }
    }
}

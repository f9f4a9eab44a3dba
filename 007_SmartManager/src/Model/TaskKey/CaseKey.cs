/*
 * ISourceKey that names a case by integer ID. ToDictionary yields TYPE "CASE" plus ID, the same
 * shape TaskKey uses with "TASK".
 */
using SmartManager.Interfaces;
using System.Collections.Generic;

namespace SmartManager.Model.TaskKey
{
    public class CaseKey : ISourceKey
    {
        public CaseKey(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"TYPE", "CASE" },
                {"ID", Id }
            };
        }
    }
}

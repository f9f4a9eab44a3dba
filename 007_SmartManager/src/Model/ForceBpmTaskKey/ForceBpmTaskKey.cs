/*
 * Identifies a task together with the business object it belongs to, for code that accepts an
 * ISourceKey. All values are set once in the constructor and are read-only afterwards.
 * ToDictionary flattens them into a map with upper-case keys and TYPE fixed to "TASK".
 */
using SmartManager.Interfaces;
using System.Collections.Generic;

namespace SmartManager.Model.ForceBpmTaskKey
{
    public class ForceBpmTaskKey : ISourceKey
    {
        public ForceBpmTaskKey(int id, int businessObjectKey, string businessObjectDefinitionCode, int businessObjectKeyType)
        {
            Id = id;
            BusinessObjectKey = businessObjectKey;
            BusinessObjectDefinitionCode = businessObjectDefinitionCode;
            BusinessObjectKeyType = businessObjectKeyType;
        }

        public int Id { get; private set; }
        public int BusinessObjectKey { get; private set; }
        public string BusinessObjectDefinitionCode { get; private set; }
        public int BusinessObjectKeyType { get; private set; }

        /// <summary>
        /// TYPE is "TASK", the same as TaskKey, so only the extra BUSINESSOBJECT entries tell the
        /// two kinds of key apart in the resulting map.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"TYPE", "TASK" },
                {"ID", Id },
                {"BUSINESSOBJECTDEFINITIONCODE", BusinessObjectDefinitionCode },
                {"BUSINESSOBJECTKEY", BusinessObjectKey },
                {"BUSINESSOBJECTKEYTYPE", BusinessObjectKeyType },
            };
        }
    }
}

/*
 * ISourceKey for a document, made of three strings, Arso, KeyValue and KidCopy, fixed at
 * construction. ToDictionary emits them under ARSO, KEYVALUE and KIDCOPY with TYPE "DOCUMENT".
 * Unlike CaseKey and TaskKey, it carries no integer ID.
 */
using SmartManager.Interfaces;
using System.Collections.Generic;

namespace SmartManager.Model.TaskKey
{
    public class DocumentKey : ISourceKey
    {
        public DocumentKey(string arso, string keyValue, string kidCopy)
        {
            Arso = arso;
            KeyValue = keyValue;
            KidCopy = kidCopy;
        }

        public string Arso { get; private set; }
        public string KeyValue { get; private set; }
        public string KidCopy { get; private set; }

        public Dictionary<string, object> ToDictionary()
        {
            return new Dictionary<string, object>()
            {
                {"TYPE", "DOCUMENT" },
                {"ARSO", Arso },
                {"KEYVALUE", KeyValue },
                {"KIDCOPY", KidCopy },
            };
        }
    }
}

/*
 * Lets an implementer present itself as a dictionary of string keys to object values.
 */
using System.Collections.Generic;

namespace SmartManager.Interfaces
{
    public interface ISourceKey
    {
        Dictionary<string, object> ToDictionary();
    }
}

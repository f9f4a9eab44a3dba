/*
 * Read-write folder contract with a name, code, count and index.
 */
using System;

namespace SmartManager.Model
{
    public interface IFolder
    {
        string Name { get; set; }
        string Code { get; set; }
        int Count { get; set; }
        int Index { get; set; }
    }
}

/*
 * Declares a single read-only DateTime, Time, that implementers must expose.
 */
using System;

namespace Common.CoreStandard
{
    public interface ITimeEntity
    {
        DateTime Time { get; }
    }
}

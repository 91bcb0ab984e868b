/*
 * Supplies the current UTC time to code such as MemoryCache.
 */
using System;

namespace AppCore
{
    public interface IClock
    {
        DateTime UtcTimeNow { get; }
    }
}

/*
 * Logs exceptions with optional custom data, and plain trace messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AppCore.Logging
{
    public interface ILogger
    {
        void Error(Exception ex, IDictionary customData = null);

        void Trace(string message);
    }
}

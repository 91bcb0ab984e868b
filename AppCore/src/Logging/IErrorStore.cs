/*
 * Stores an exception with optional custom data and tags.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AppCore.Logging
{
    public interface IErrorStore
    {
        void Store(Exception ex, IDictionary customData = null, IList<string> tags = null);
    }
}

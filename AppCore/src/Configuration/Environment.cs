/*
 * Lists deployment environments; Dev is zero and thus the default value.
 */
using System;

namespace AppCore.Configuration
{
    public enum Environment
    {
        Dev,
        Staging,
        Live,
        OnDemand
    }
}

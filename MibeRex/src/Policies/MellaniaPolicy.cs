using System;
using System.Net;
using Polly;

namespace MibeRex.Policies
{
    /// <summary>
    /// Shared Polly policies. The field is static and assignable, so replacing it affects every
    /// caller.
    /// </summary>
    public static class MellaniaPolicy
    {
        /// <summary>
        /// The retry policy for use when the network is unreliable.
        /// </summary>
        public static AsyncPolicy Retry =
            Policy
                .Handle<WebException>()
                .WaitAndRetryAsync(new[]
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(2),
                    TimeSpan.FromSeconds(3)
                });
    }
}

/*
 * Thrown instead of sending a request while the circuit is open.
 */
using System;

namespace MibeRex.Exceptions
{
    public class NetworkCircuitBreakerException : Exception
    {
        public NetworkCircuitBreakerException(string message) : base(message)
        {
        }
    }
}

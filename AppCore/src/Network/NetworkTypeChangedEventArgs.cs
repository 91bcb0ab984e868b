/*
 * Event arguments carrying the new NetworkType, which is set in the constructor and cannot be
 * changed from outside.
 */
using System;
namespace AppCore.Network
{
    public class NetworkTypeChangedEventArgs : EventArgs
    {
        public NetworkTypeChangedEventArgs(NetworkType type)
        {
            NetworkType = type;
        }

        public NetworkType NetworkType { get; private set; }
    }
}

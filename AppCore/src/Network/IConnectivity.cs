using System;

namespace AppCore.Network
{
    public enum NetworkType
    {
        /// <summary>
        /// The system could not determine the status of the network connection.
        /// </summary>
        Unknown,

        /// <summary>
        /// There is no network connection.
        /// </summary>
        None,

        /// <summary>
        /// Connection to the Local Network (LAN, WLAN, WWAN or WPAN)
        /// </summary>
        Local,

        /// <summary>
        /// The connection to both a local network and the Internet.
        /// However, the Internet connection is considered constrained in some manner, such as being metered.
        /// </summary>
        ConstrainedInternet,

        /// <summary>
        /// The connection to both a local network and the Internet.
        /// </summary>
        Internet
    }

    /// <summary>
    /// Reports the network type and raises an event when it changes.
    /// </summary>
    public interface IConnectivity
    {
        NetworkType NetworkType { get; }

        event EventHandler<NetworkTypeChangedEventArgs> NetworkTypeChanged;
    }
}

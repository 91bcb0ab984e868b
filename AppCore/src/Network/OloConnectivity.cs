/*
 * Adapts the Xamarin.Essentials Connectivity API to the app's IConnectivity. NetworkType reads the
 * current NetworkAccess on every access and maps it to the app's type. The constructor subscribes
 * to the static ConnectivityChanged event and republishes each change as NetworkTypeChanged with
 * the mapped type. Dispose removes that subscription; otherwise the static event keeps the
 * instance alive.
 */
using MibeRex;
using Xamarin.Essentials;
using System;

namespace AppCore.Network
{
    public class OloConnectivity : IConnectivity, IDisposable
    {
        public OloConnectivity()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public NetworkType NetworkType => FromNetworkAccess(Connectivity.NetworkAccess);

        public event EventHandler<NetworkTypeChangedEventArgs> NetworkTypeChanged;

        void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Raising the event does nothing when there are no subscribers.
            NetworkTypeChanged?.Invoke(this, new NetworkTypeChangedEventArgs(FromNetworkAccess(e.NetworkAccess)));
        }

        /// <summary>
        /// Maps each platform access level one to one. Unknown and any unlisted value become
        /// NetworkType.Unknown.
        /// </summary>
        NetworkType FromNetworkAccess(Xamarin.Essentials.NetworkAccess access)
        {
            switch (access)
            {
                case Xamarin.Essentials.NetworkAccess.None:
                    return NetworkType.None;
                case Xamarin.Essentials.NetworkAccess.Local:
                    return NetworkType.Local;
                case Xamarin.Essentials.NetworkAccess.ConstrainedInternet:
                    return NetworkType.ConstrainedInternet;
                case Xamarin.Essentials.NetworkAccess.Internet:
                    return NetworkType.Internet;
                default:
                    return NetworkType.Unknown;
            }
        }

        public void Dispose()
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }
    }
}

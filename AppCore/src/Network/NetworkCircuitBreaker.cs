/*
 * Keeps a circuit status in step with the network type reported by IConnectivity. The constructor
 * sets the status from the current network type and subscribes to changes. Each change recomputes
 * the status, and CheckCircuit returns the latest value. No network, local-only access or
 * constrained access opens the circuit with a localized reason text. Dispose removes the
 * subscription.
 */
using MibeRex.Network;
using MvvmCross.Localization;
using System;

namespace AppCore.Network
{
    public class NetworkCircuitBreaker : ICircuitBreaker, IDisposable
    {
        private CircuitStatus _status;
        private readonly IMvxLanguageBinder _languageBinder;

        IConnectivity _connectivity;

        public NetworkCircuitBreaker(IConnectivity connectivity, IMvxLanguageBinder languageBinder)
        {
            _languageBinder = languageBinder;
            _connectivity = connectivity;

            // Sets the status before subscribing, because the event fires only on later changes.
            // Without this, CheckCircuit would return the default status until the first change.
            UpdateCircuitStatus(_connectivity.NetworkType);

            connectivity.NetworkTypeChanged += OnNetworkTypeChanged;
        }

        public CircuitStatus CheckCircuit()
        {
            return _status;
        }

        void OnNetworkTypeChanged(object sender, NetworkTypeChangedEventArgs e)
        {
            UpdateCircuitStatus(e.NetworkType);
        }

        void UpdateCircuitStatus(NetworkType access)
        {
            switch (access)
            {
                case NetworkType.None:
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_None"));
                    break;
                case NetworkType.Local:
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_Local"));
                    break;
                case NetworkType.ConstrainedInternet:
                    _status = CircuitStatus.Open(_languageBinder.GetText("NetworkCircuitBreaker_NetworkType_Constrained"));
                    break;
                // Unknown falls through to Closed together with Internet and any other value, so
                // an undetermined network type does not open the circuit.
                case NetworkType.Unknown:
                case NetworkType.Internet:
                default:
                    _status = CircuitStatus.Closed();
                    break;
            }
        }

        public void Dispose()
        {
            // Unsubscribing lets the connectivity source stop holding a reference to this breaker.
            if (_connectivity != null)
                _connectivity.NetworkTypeChanged -= OnNetworkTypeChanged;
        }
    }
}

/*
 * Wraps an MvvmCross location watcher behind permission checks. Start requires location permission
 * and then starts coarse updates at ten-minute intervals, in background or foreground mode as
 * chosen at construction. Each update is re-raised as CurrentLocationChanged without the location
 * itself, so listeners read it back from CurrentLocation.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugin.Location;

namespace AppCore.Services
{
    public class LocationService : ILocationService
    {
        private readonly IMvxLocationWatcher _locationWatcher;
        private readonly IPermissionsService _permissionsService;

        public LocationService(IMvxLocationWatcher locationWatcher, IPermissionsService permissionsService, bool backgroundTracking)
        {
            _locationWatcher = locationWatcher;
            _permissionsService = permissionsService;
            TracksInBackground = backgroundTracking;
        }

        public bool TracksInBackground { get; }

        public bool LocationServiceStarted => _locationWatcher != null && _locationWatcher.Started;

        public MvxGeoLocation CurrentLocation
        {
            get
            {
                // A null watcher or any exception thrown while reading the location yields null.
                try
                {
                    return _locationWatcher?.CurrentLocation;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public event EventHandler CurrentLocationChanged;

        public async Task<bool> Start()
        {
            // Stopping first lets a repeated Start restart the watcher with fresh options. When
            // permission is missing, Start returns false and the watcher stays stopped.
            Stop();
            if (!await _permissionsService.LocationPermissionIsGrantedAsync()) return false;

            // The empty error callback discards watcher errors.
            _locationWatcher?.Start(new MvxLocationOptions
                {
                    Accuracy = MvxLocationAccuracy.Coarse,
                    TimeBetweenUpdates = TimeSpan.FromMinutes(10),
                    TrackingMode = TracksInBackground ? MvxLocationTrackingMode.Background : MvxLocationTrackingMode.Foreground
                },
                OnLocationChanged,
                error => { });

            return true;
        }

        public void Stop()
        {
            // The watcher is stopped only when it reports itself started.
            if (LocationServiceStarted) _locationWatcher?.Stop();
        }

        private void OnLocationChanged(MvxGeoLocation location)
        {
            CurrentLocationChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Declares location tracking that is started asynchronously and stopped, and that reports its
 * current location and changes through an event.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugin.Location;

namespace AppCore.Services
{
    public interface ILocationService
    {
        event EventHandler CurrentLocationChanged;

        MvxGeoLocation CurrentLocation { get; }

        bool TracksInBackground { get; }

        Task<bool> Start();

        void Stop();

        bool LocationServiceStarted { get; }
    }
}

/*
 * Turns a free-text address into coordinates through Android's platform geocoder, returning an
 * empty result on devices with no geocoder present.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using IGeocoder = AppCore.Services.IGeocoder;
using Java.Lang;
using Android.Locations;
using Android.Runtime;
using Location = MvvmCross.Plugin.Location.MvxCoordinates;

namespace AppCoreUI.Droid
{
    public class Geocoder : IGeocoder
    {
        private readonly Android.Locations.Geocoder _geocoder;

        public Geocoder(Android.Content.Context context)
        {
            _geocoder = Android.Locations.Geocoder.IsPresent ? new Android.Locations.Geocoder(context) : null;
        }

        public async Task<IEnumerable<Location>> GeocodeAddress(string address)
        {
            if (_geocoder == null)
                return System.Linq.Enumerable.Empty<Location>();

            // Asks for at most five matches; the continuation may resume on any thread.
            var locations = await _geocoder.GetFromLocationNameAsync(address, 5).ConfigureAwait(false);
            // Select is lazy, so the coordinate objects are built only when the caller enumerates.
            return System.Linq.Enumerable.Select(locations, m => new Location { Latitude = m.Latitude, Longitude = m.Longitude });
        }
    }
}

// Stand-in for the Android implementations of the MvvmCross Location and PhoneCall plugins. The
// device's location is set by a setting: the environment variable MELLANIA_DEVICE_LOCATION="lat,lng"
// (or CurrentLocation set in code); with none the watcher reports the position as unavailable. A phone
// call sends a dial intent, which the activity stack records (ActivityStack.ExternalIntents).
using System;
using System.Globalization;
using Android.Content;

namespace MvvmCross.Plugin.Location
{
    public class MvxAndroidLocationWatcher : IMvxLocationWatcher
    {
        public const string LocationVariable = "MELLANIA_DEVICE_LOCATION";

        private MvxGeoLocation _currentLocation;

        public bool Started { get; private set; }

        /// <summary>The device's location: the one set, else the one the environment variable names, else null.</summary>
        public MvxGeoLocation CurrentLocation
        {
            get => _currentLocation ?? FromSetting();
            set => _currentLocation = value;
        }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            Started = true;
            var location = CurrentLocation;
            if (location != null)
                success?.Invoke(location);
            else
                error?.Invoke(new MvxLocationError(MvxLocationErrorCode.PositionUnavailable));
        }

        public void Stop() => Started = false;

        private static MvxGeoLocation FromSetting()
        {
            var parts = (Environment.GetEnvironmentVariable(LocationVariable) ?? "").Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return null;
            return new MvxGeoLocation
            {
                Coordinates = new MvxCoordinates { Latitude = latitude, Longitude = longitude, Accuracy = 10 },
                Timestamp = DateTimeOffset.Now
            };
        }
    }
}

namespace MvvmCross.Plugin.PhoneCall
{
    public class MvxPhoneCallTask : IMvxPhoneCallTask
    {
        public void MakePhoneCall(string name, string number)
            => Android.App.Application.Context.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number)));
    }
}

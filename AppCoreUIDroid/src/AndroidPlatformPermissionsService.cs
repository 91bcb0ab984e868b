/*
 * Tells whether Android wants a rationale shown before asking for a permission, by checking the
 * mapped Android permission names against the current activity.
 */
using System.Collections.Generic;
using AppCore.Services;
using Android;
using Android.Support.V4.App;
using Xamarin.Essentials;
using Application = Android.App.Application;
using Permission = Android.Content.PM.Permission;

namespace AppCoreUI.Droid
{
    public class AndroidPlatformPermissionsService : PlatformPermissionsService
    {
        public override bool ShouldShowRequestPermissionRationale(Permissions.BasePlatformPermission permission)
        {
            var requestNames = new List<string>();

            var activity = Platform.CurrentActivity;
            if (activity != null)
            {
                // Only the always-on location permission maps to Android names; for any other
                // permission the list stays empty and the result is false.
                if (permission is Permissions.LocationAlways)
                {
                    requestNames.AddRange(new[]
                    {
                        Manifest.Permission.AccessCoarseLocation,
                        Manifest.Permission.AccessFineLocation
                    });
                }

                // Returns true as soon as either coarse or fine location needs a rationale; with
                // no current activity the result is false.
                foreach (var request in requestNames)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, request))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}

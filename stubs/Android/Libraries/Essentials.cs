// Stand-in for the Android part of Xamarin.Essentials (Platform): the activity on screen is the top of
// the activity stack; Init and the permission results are taken and kept nowhere.
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity => ActivityStack.Top;

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

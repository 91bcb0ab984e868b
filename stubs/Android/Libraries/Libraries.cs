// Stand-ins for third-party Android libraries the app calls: Square.Picasso (image loading: nothing is
// fetched or shown), Plugin.CurrentActivity (tracks the activity on screen through the application's
// activity life-cycle callbacks), Mindscape.Raygun4Net (crash reporting: records nothing) and
// Android.Gms.Maps (Google Maps view: draws nothing).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Square.Picasso
{
    public sealed class Picasso : Java.Lang.Object
    {
        static readonly Picasso Instance = new Picasso();
        Picasso() { }

        public static Picasso With(Context context) => Instance;

        /// <summary>
        /// The path is ignored and nothing is requested here, whereas Picasso's Load builds a
        /// request for that image.
        /// </summary>
        public RequestCreator Load(string path) => new RequestCreator();
    }

    public sealed class RequestCreator : Java.Lang.Object
    {
        internal RequestCreator() { }

        public RequestCreator NoFade() => this;

        /// <summary>Nothing is downloaded; the view is left as it is.</summary>
        public void Into(ImageView target) { }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Application application);
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> Implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());

        public static ICurrentActivity Current => Implementation.Value;
    }

    sealed class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        WeakReference<Activity> _activity;

        public Activity Activity
        {
            get => _activity != null && _activity.TryGetTarget(out var activity) ? activity : null;
            set => _activity = new WeakReference<Activity>(value);
        }

        public Context AppContext => Application.Context;

        public void Init(Application application)
        {
            application.UnregisterActivityLifecycleCallbacks(this);
            application.RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => Activity = activity;
        public void OnActivityStarted(Activity activity) { }
        public void OnActivityResumed(Activity activity) => Activity = activity;
        public void OnActivityPaused(Activity activity) { }
        public void OnActivityStopped(Activity activity) { }
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }

        public void OnActivityDestroyed(Activity activity)
        {
            if (Activity == activity)
                Activity = null;
        }
    }
}

namespace Mindscape.Raygun4Net
{
    public sealed class RaygunClient
    {
        static readonly RaygunClient Instance = new RaygunClient();
        RaygunClient() { }

        public static RaygunClient Current => Instance;

        /// <summary>No sessions or crashes are reported.</summary>
        public void AttachPulse(Activity mainActivity) { }

        /// <summary>The error is not sent anywhere.</summary>
        public void Send(Exception exception, System.Collections.Generic.IList<string> tags, System.Collections.IDictionary userCustomData) { }
    }
}

namespace Android.Gms.Maps
{
    public class MapView : FrameLayout
    {
        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// These life-cycle calls do nothing here, whereas the Google Maps MapView needs them
        /// forwarded to create, show, pause and release its map.
        /// </summary>
        public void OnCreate(Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
    }
}

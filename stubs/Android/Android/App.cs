// Stand-in for Android.App: the application, activities and their life cycle. StartActivity creates the
// activity the intent names and runs OnCreate, OnStart, OnPostCreate, OnResume, OnPostResume (pausing
// and stopping the one below); Finish runs OnPause, OnStop, OnDestroy and resumes the one below.
// ActivityStack (stand-in only) holds the running activities so a host can see which one is on screen. An
// intent that names no activity goes to the one whose manifest intent filter takes it, as its launchMode says.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.Accessibility;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Application _current;
        readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>
        /// A device always has a locale: en-US where the process has none (LANG=C); one the environment sets is kept.
        /// App work sent to the main thread runs as a UI operation of the main looper.
        /// </summary>
        static Application()
        {
            Xamarin.Essentials.MainThread.Dispatcher = Looper.MainLooper.Post;
            Xamarin.Essentials.MainThread.OnHostMainThread = () => Looper.IsMainThread;
            if (System.Globalization.CultureInfo.CurrentCulture.Name == "")
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
        }

        /// <summary>As the OS does before OnCreate, the application gets its base context at once.</summary>
        public Application() { _current = this; Attach(new ContextImpl()); }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { _current = this; Attach(new ContextImpl()); }

        /// <summary>The application object of the process (the last one created).</summary>
        public static Context Context => _current;

        public virtual void OnCreate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (_callbacks) _callbacks.Remove(callback); }

        internal static void Dispatch(System.Action<IActivityLifecycleCallbacks> call)
        {
            var app = _current;
            if (app == null)
                return;
            IActivityLifecycleCallbacks[] callbacks;
            lock (app._callbacks)
                callbacks = app._callbacks.ToArray();
            foreach (var callback in callbacks)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : ContextThemeWrapper
    {
        internal enum State { New, Created, Started, Resumed, Destroyed }

        FrameLayout _content;
        LayoutInflater _inflater;
        Menu _optionsMenu;

        public Activity() { }
        protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        internal State LifecycleState { get; set; }

        public Intent Intent { get; set; }
        public Application Application => (Application)Android.App.Application.Context;
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => LifecycleState == State.Destroyed;

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        /// <summary>The window's content frame (android.R.id.content).</summary>
        internal FrameLayout Content => _content ?? (_content = new FrameLayout(this) { Id = Android.Resource.Id.Content });

        internal IMenu OptionsMenu => _optionsMenu;

        public override Java.Lang.Object GetSystemService(string name)
        {
            if (name != LayoutInflaterService)
                return base.GetSystemService(name);
            return _inflater ?? (_inflater = ((LayoutInflater)base.GetSystemService(name) ?? new LayoutInflater(this)).CloneInContext(this));
        }

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Content.RemoveAllViews();
            Content.AddView(view);
        }

        public View FindViewById(int id) => Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>Runs at once, on the calling thread, as one UI operation.</summary>
        public void RunOnUiThread(System.Action action) => Looper.Run(action);

        public virtual void Finish() => ActivityStack.Finish(this);

        /// <summary>
        /// This stub only finishes the activity, while Android's Activity first pops its fragment
        /// back stack and finishes only when nothing was popped.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual bool DispatchPopulateAccessibilityEvent(AccessibilityEvent e) => false;

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Builds the options menu again (OnCreateOptionsMenu, OnPrepareOptionsMenu) when the activity is on screen.</summary>
        public virtual void InvalidateOptionsMenu()
        {
            if (LifecycleState == State.Resumed)
                BuildOptionsMenu();
        }

        internal virtual void BuildOptionsMenu()
        {
            var menu = new Menu(this, item => OnOptionsItemSelected(item));
            if (OnCreateOptionsMenu(menu))
                OnPrepareOptionsMenu(menu);
            _optionsMenu = menu;
        }

        internal void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); Move(State.Created); }
        internal void PerformStart() { OnStart(); Move(State.Started); }
        internal void PerformRestart() { OnRestart(); PerformStart(); }
        internal void PerformPostCreate() => OnPostCreate(null);

        internal void PerformResume()
        {
            OnResume();
            if (!Move(State.Resumed))
                return;
            OnPostResume();
            BuildOptionsMenu();
        }

        /// <summary>A callback may finish the activity; it then stays destroyed.</summary>
        bool Move(State state)
        {
            if (IsFinishing || LifecycleState == State.Destroyed)
                return false;
            LifecycleState = state;
            return true;
        }

        internal void PerformPause() { LifecycleState = State.Started; OnPause(); }
        internal void PerformStop() { LifecycleState = State.Created; OnStop(); }
        internal void PerformDestroy() { LifecycleState = State.Destroyed; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }
    }

    /// <summary>Stand-in only: the running activities, the top one last, and the intents no activity here handles.</summary>
    public static class ActivityStack
    {
        static readonly List<Activity> Running = new List<Activity>();
        static readonly List<Intent> External = new List<Intent>();

        /// <summary>The activity on screen, or null.</summary>
        public static Activity Top { get { lock (Running) return Running.LastOrDefault(a => !a.IsFinishing); } }

        public static IReadOnlyList<Activity> Activities { get { lock (Running) return Running.ToList(); } }

        /// <summary>Intents with no activity type (opening the browser, the dialer), in the order sent.</summary>
        public static IReadOnlyList<Intent> ExternalIntents { get { lock (External) return External.ToList(); } }

        /// <summary>
        /// Runs at once on the calling thread, so the new activity is created, started and resumed
        /// before Start returns; Android's startActivity returns first and launches the activity
        /// later.
        /// </summary>
        internal static void Start(Intent intent, Context from) => Looper.Run(() =>
        {
            intent.ActivityType = intent.ActivityType ?? AppPackage.Resolve(intent);
            if (intent.ActivityType == null)
            {
                lock (External)
                    External.Add(intent);
                return;
            }

            // singleTask: the running instance takes the intent, the ones above it finish; singleTop: the one on top.
            var previous = Top;
            var launchMode = AppPackage.LaunchMode(intent.ActivityType);
            var running = launchMode == "singleTask" ? Activities.LastOrDefault(a => a.GetType() == intent.ActivityType && !a.IsFinishing)
                : previous?.GetType() == intent.ActivityType && (intent.Flags.HasFlag(ActivityFlags.SingleTop) || launchMode == "singleTop") ? previous : null;
            if (running != null)
            {
                foreach (var above in Activities.SkipWhile(a => a != running).Skip(1).Reverse())
                    Finish(above);
                running.PerformNewIntent(intent);
                return;
            }

            var activity = (Activity)Activator.CreateInstance(intent.ActivityType, true);
            activity.Intent = intent;
            activity.Attach(from?.ApplicationContext ?? from);
            if (previous?.LifecycleState == Activity.State.Resumed)
                previous.PerformPause();
            lock (Running)
                Running.Add(activity);

            activity.PerformCreate(null);
            if (activity.IsFinishing) return;
            activity.PerformStart();
            if (activity.IsFinishing) return;
            activity.PerformPostCreate();
            if (activity.IsFinishing) return;
            activity.PerformResume();
            if (activity.IsFinishing) return;

            foreach (var below in Activities.Where(a => a != activity && !a.IsFinishing))
            {
                // ClearTask finishes the other activities here even when NewTask is not set, which
                // Android requires alongside it.
                if (intent.Flags.HasFlag(ActivityFlags.ClearTask) || below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    Finish(below);
                else if (below.LifecycleState == Activity.State.Started)
                    below.PerformStop();
            }
        });

        internal static void Finish(Activity activity) => Looper.Run(() =>
        {
            if (activity.IsFinishing)
                return;
            var wasTop = activity == Top;
            activity.IsFinishing = true;
            // In this stub the finishing activity is paused, stopped and destroyed before the one
            // below is resumed; Android resumes the one below right after the pause and stops and
            // destroys the finishing activity later.
            if (activity.LifecycleState == Activity.State.Resumed)
                activity.PerformPause();
            if (activity.LifecycleState == Activity.State.Started)
                activity.PerformStop();
            if (activity.LifecycleState != Activity.State.Destroyed)
                activity.PerformDestroy();
            lock (Running)
                Running.Remove(activity);

            var next = wasTop ? Top : null;
            if (next == null || next.LifecycleState == Activity.State.Resumed)
                return;
            if (next.LifecycleState == Activity.State.Created)
                next.PerformRestart();
            next.PerformResume();
        });
    }
}

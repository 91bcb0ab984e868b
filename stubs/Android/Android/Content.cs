// Stand-in for Android.Content (contexts, intents, in-memory shared preferences), Android.Content.PM,
// Android.Net, Android.Provider and Android.Database. A context gives the app's resources, files in the
// folder data/ beside the program, system services that do nothing, and StartActivity, which runs the activity life cycle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000, NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x4000000, NoHistory = 0x40000000,
    }

    /// <summary>What the app package says about itself (AndroidManifest.xml beside the program, when there is one).</summary>
    internal static class AppPackage
    {
        static readonly Lazy<XElement> Manifest = new Lazy<XElement>(() =>
        {
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(path) ? XDocument.Load(path).Root : new XElement("manifest");
        });

        internal static string Name => (string)Manifest.Value.Attribute("package") ?? "com.ralmevel.app";
        internal static string VersionName => (string)Manifest.Value.Attribute(ResourceStore.AndroidNs + "versionName") ?? "1.0";

        static IEnumerable<XElement> Activities => Manifest.Value.Descendants("activity");
        static string Attr(XElement element, string name) => (string)element.Attribute(ResourceStore.AndroidNs + name);

        /// <summary>The activity whose intent filter takes an intent that names none (its action and data scheme).</summary>
        internal static Type Resolve(Intent intent) => Activities
            .Where(activity => activity.Elements("intent-filter").Any(filter =>
                filter.Elements("action").Any(action => Attr(action, "name") == intent.Action)
                && filter.Elements("data").Any(data => ResourceStore.Text(Attr(data, "scheme")) == intent.Data?.Scheme)))
            .Select(activity => AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(Attr(activity, "name"))).FirstOrDefault(type => type != null))
            .FirstOrDefault(type => type != null);

        internal static string LaunchMode(Type activity) =>
            Activities.Where(element => Attr(element, "name") == activity.FullName).Select(element => Attr(element, "launchMode")).FirstOrDefault();

        internal static readonly Dictionary<string, SharedPreferences> Preferences = new Dictionary<string, SharedPreferences>();
        internal static readonly Resources.Theme Theme = new Resources.Theme();
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        Android.Views.LayoutInflater _inflater;

        protected Context() { }
        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public virtual string PackageName => AppPackage.Name;
        /// <summary>The app's own storage: a folder beside the program, so that each checkout's runs keep their own.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(System.IO.Path.Combine(AppContext.BaseDirectory, "data", PackageName, "files"));
        public virtual Resources Resources => Resources.System;
        public virtual AssetManager Assets { get; } = new AssetManager();
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Resources.Theme Theme => AppPackage.Theme;

        public virtual void SetTheme(int resid) => AppPackage.Theme.ResId = resid;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (AppPackage.Preferences)
            {
                if (!AppPackage.Preferences.TryGetValue(name, out var preferences))
                    AppPackage.Preferences[name] = preferences = new SharedPreferences();
                return preferences;
            }
        }

        /// <summary>Starts the activity the intent names and runs its life cycle; other intents
        /// (the browser, the dialer) are recorded in ActivityStack.ExternalIntents.</summary>
        public virtual void StartActivity(Intent intent) => Android.App.ActivityStack.Start(intent, this);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AccessibilityService: return Android.Views.Accessibility.AccessibilityManager.Instance;
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
                case LayoutInflaterService: return _inflater ?? (_inflater = new Android.Views.LayoutInflater(this));
                // Names other than these three give null in this stub, while Android returns its
                // system service for any valid service name, such as the connectivity service.
                default: return null;
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context @base) { BaseContext = @base; }
        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Context BaseContext { get; private set; }

        protected virtual void AttachBaseContext(Context @base) => BaseContext = @base;

        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Java.Lang.Object GetSystemService(string name) => BaseContext != null ? BaseContext.GetSystemService(name) : base.GetSystemService(name);
    }

    /// <summary>The base context the OS gives an application.</summary>
    internal sealed class ContextImpl : Context
    {
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ContentResolver : Java.Lang.Object { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The packageContext argument is ignored in this stub. Android uses it to take the package
        /// name for the intent's component; this stub only records the type.
        /// </summary>
        public Intent(Context packageContext, Type type) { ActivityType = type; }

        /// <summary>The activity class the intent names (its component), or null.</summary>
        public Type ActivityType { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Extras.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, Java.IO.ISerializable value) { Extras.PutSerializable(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        public long GetLongExtra(string name, long defaultValue) => Extras.GetLong(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public Java.IO.ISerializable GetSerializableExtra(string name) => Extras.GetSerializable(name);

        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={ActivityType?.FullName} }}";
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Shared preferences kept in memory for the life of the process.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }
        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        T Get<T>(string key, T defValue)
        {
            lock (_values)
                return _values.TryGetValue(key, out var value) && value is T typed ? typed : defValue;
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _owner;
            readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();
            bool _clear;

            public Editor(SharedPreferences owner) { _owner = owner; }

            ISharedPreferencesEditor Put(string key, object value)
            {
                _changes.Add(values => values[key] = value);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(values => values.Remove(key));
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (_owner._values)
                {
                    if (_clear)
                        _owner._values.Clear();
                    foreach (var change in _changes)
                        change(_owner._values);
                }
                _changes.Clear();
                _clear = false;
                return true;
            }

            /// <summary>
            /// Apply is synchronous in this stub and returns after Commit finishes. Android's Apply
            /// updates memory at once and writes to disk in the background. Since these preferences
            /// live only in memory, the visible result is the same.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, FontScale = 1073741824,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives an info object in this stub, with the app's own version, and the
        /// flags are ignored. Android throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = packageName, VersionName = AppPackage.VersionName };
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _text;
        readonly System.Uri _parsed;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _parsed);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _parsed?.Scheme;
        public string Host => _parsed?.Host;
        public string Path => _parsed?.AbsolutePath;

        public string GetQueryParameter(string key)
        {
            var query = _parsed?.Query.TrimStart('?') ?? "";
            // Values are decoded with UnescapeDataString in this stub, so a "+" stays "+".
            // Android's getQueryParameter decodes "+" as a space.
            return query.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => System.Uri.UnescapeDataString(p[0]) == key)
                .Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1]) : "").FirstOrDefault();
        }

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri other && other._text == _text;
        public override int GetHashCode() => _text?.GetHashCode() ?? 0;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>A fixed device id; other settings are unset.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? "0123456789abcdef" : null;
        }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }
}

// Replaces the Xamarin.Essentials members AppCore calls (the served package throws for them off a
// device): the main thread, preferences, connectivity, permissions, device and app information. They
// are the device's: values are kept in memory and can be set by the host.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Work runs inline unless the host sets Dispatcher (which posts an action to its main thread)
    /// and OnHostMainThread (whether the calling thread is running as that thread).
    /// </summary>
    public static class MainThread
    {
        public static Action<Action> Dispatcher { get; set; }

        public static Func<bool> OnHostMainThread { get; set; }

        public static bool IsMainThread
            => Dispatcher == null || OnHostMainThread == null || OnHostMainThread();

        /// <summary>
        /// The main thread's synchronization context, as a device's main thread has one; with no
        /// loop of its own here, what is posted to it runs on the thread pool.
        /// </summary>
        private static readonly SynchronizationContext Context = new SynchronizationContext();

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (!IsMainThread)
            {
                Dispatcher(() => BeginInvokeOnMainThread(action));
                return;
            }
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(previous ?? Context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        public static Task InvokeOnMainThreadAsync(Action action)
            => InvokeOnMainThreadAsync(() => { action(); return Task.FromResult(true); });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
            => InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => InvokeOnMainThreadAsync(() => Task.FromResult(func()));

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (IsMainThread)
            {
                try
                {
                    return funcTask();
                }
                catch (Exception ex)
                {
                    return Task.FromException<T>(ex);
                }
            }

            var completion = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    completion.SetResult(await funcTask());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            });
            return completion.Task;
        }
    }

    public static class Preferences
    {
        private static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public static bool Get(string key, bool defaultValue) => Values.TryGetValue(key, out var value) ? (bool)value : defaultValue;

        public static void Set(string key, bool value) => Values[key] = value;
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>The device is online unless the host says otherwise; a change raises ConnectivityChanged.</summary>
    public static class Connectivity
    {
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (_networkAccess == value)
                    return;
                _networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    /// <summary>
    /// The device's answers: a permission is Denied until requested, and a request is granted unless
    /// the host has set another status for it in Statuses.
    /// </summary>
    public static class Permissions
    {
        public static readonly ConcurrentDictionary<Type, PermissionStatus> Statuses = new ConcurrentDictionary<Type, PermissionStatus>();

        public abstract class BasePlatformPermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync()
                => Task.FromResult(Statuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Denied);

            public virtual Task<PermissionStatus> RequestAsync()
                => Task.FromResult(Statuses.AddOrUpdate(GetType(), PermissionStatus.Granted,
                    (_, status) => status == PermissionStatus.Denied ? PermissionStatus.Granted : status));
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
        }

        public class LocationAlways : BasePlatformPermission
        {
        }
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => Name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version { get; set; } = new Version(10, 0);
    }

    public static class AppInfo
    {
        /// <summary>Opens the app's settings page: there is none off the device.</summary>
        public static void ShowSettingsUI()
        {
        }
    }
}

// Stand-in for Android.OS: bundles, the build version, and the main looper. The main looper stands for
// the device's one main thread: each UI operation (an activity starting, a fragment transaction, a tap,
// RunOnUiThread) holds it, so UI operations run one at a time whichever thread starts them. Work posted
// while one runs runs when it returns; work posted while none runs runs at once on the posting thread.
// Transition ends wait in the queue for the next UI operation or RunQueued().
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IBinder { }

    public class Message : Java.Lang.Object { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public bool IsEmpty => _values.Count == 0;
        public ICollection<string> KeySet() => _values.Keys;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void Remove(string key) => _values.Remove(key);

        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public void PutStringArray(string key, string[] value) => _values[key] = value;
        public string[] GetStringArray(string key) => _values.TryGetValue(key, out var v) ? v as string[] : null;
        public void PutInt(string key, int value) => _values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => _values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutLong(string key, long value) => _values[key] = value;
        public long GetLong(string key, long defaultValue = 0) => _values.TryGetValue(key, out var v) && v is long l ? l : defaultValue;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => _values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public void PutSerializable(string key, Java.IO.ISerializable value) => _values[key] = value;
        public Java.IO.ISerializable GetSerializable(string key) => _values.TryGetValue(key, out var v) ? v as Java.IO.ISerializable : null;
    }

    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }

        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainLooper;

        readonly Queue<Action> _queue = new Queue<Action>();
        /// <summary>Held by the thread running a UI operation: the device's main thread.</summary>
        static readonly object Hold = new object();
        [ThreadStatic] static int _depth;
        /// <summary>The main thread's synchronization context, whichever thread runs the operation; what is posted to it runs on the thread pool.</summary>
        static readonly SynchronizationContext Context = new SynchronizationContext();

        /// <summary>Whether this thread is running a UI operation, as code on the main thread is.</summary>
        internal static bool IsMainThread => Monitor.IsEntered(Hold);

        /// <summary>Runs <paramref name="work"/> as one UI operation once no other thread runs one; queued work runs when the outermost one returns.</summary>
        internal static void Run(Action work)
        {
            lock (Hold)
                RunHeld(work);
            if (_depth == 0)
                MainLooper.RunQueued();
        }

        static void RunHeld(Action work)
        {
            var caller = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            _depth++;
            try { work(); }
            finally
            {
                _depth--;
                SynchronizationContext.SetSynchronizationContext(caller);
            }
        }

        internal static T Run<T>(Func<T> work)
        {
            var result = default(T);
            Run(() => { result = work(); });
            return result;
        }

        /// <summary>Queues work; runs it at once when no UI operation is running, else the running one runs it when it returns.</summary>
        internal void Post(Action action)
        {
            Enqueue(action);
            if (_depth == 0)
                RunQueued();
        }

        internal void Enqueue(Action action)
        {
            lock (_queue)
                _queue.Enqueue(action);
        }

        bool HasQueued { get { lock (_queue) return _queue.Count > 0; } }

        /// <summary>
        /// Stand-in only: runs queued work (posts, transition ends) until none is left; returns how many ran.
        /// While another thread runs a UI operation it returns at once: that thread runs the queue when it is done.
        /// </summary>
        public int RunQueued()
        {
            var count = 0;
            while (HasQueued && Monitor.TryEnter(Hold))
            {
                try
                {
                    while (true)
                    {
                        Action next;
                        lock (_queue)
                        {
                            if (_queue.Count == 0)
                                break;
                            next = _queue.Dequeue();
                        }
                        RunHeld(next);
                        count++;
                    }
                }
                finally { Monitor.Exit(Hold); }
            }
            return count;
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action);
            return true;
        }

        /// <summary>The delay isn't waited; the work keeps its place in the queue.</summary>
        public bool PostDelayed(Action action, long delayMillis) => Post(action);
    }
}

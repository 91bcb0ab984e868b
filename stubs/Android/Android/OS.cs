// Stand-in for Android.OS: bundles, the build version, and the main looper. The main looper is a plain
// queue run on the host's thread: work posted while a UI operation runs (an activity starting, a
// fragment transaction, RunOnUiThread) runs when that operation returns; work posted while nothing
// runs runs at once. Transition ends wait in the queue for the next UI operation or RunQueued().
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
        [ThreadStatic] static int _depth;
        static int _draining;

        /// <summary>Runs <paramref name="work"/> as one UI operation; queued work runs when the outermost one returns.</summary>
        internal static void Run(Action work)
        {
            _depth++;
            try { work(); }
            finally { _depth--; }
            if (_depth == 0)
                MainLooper.RunQueued();
        }

        internal static T Run<T>(Func<T> work)
        {
            var result = default(T);
            Run(() => { result = work(); });
            return result;
        }

        /// <summary>Queues work; runs it at once when no UI operation is running on this thread.</summary>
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

        /// <summary>Stand-in only: runs queued work (posts, transition ends) until none is left; returns how many ran.</summary>
        public int RunQueued()
        {
            if (Interlocked.CompareExchange(ref _draining, 1, 0) != 0)
                return 0;
            var count = 0;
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
                    _depth++;
                    try { next(); }
                    finally { _depth--; }
                    count++;
                }
            }
            finally { Interlocked.Exchange(ref _draining, 0); }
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

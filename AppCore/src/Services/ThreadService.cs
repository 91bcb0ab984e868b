/*
 * Passes each call straight to Xamarin.Essentials MainThread, so shared code can queue work on the
 * UI thread through an injectable interface.
 */
using System;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public class ThreadService : IThreadService
    {
        /// <summary>
        /// Queues the action and returns at once, without waiting for it to run.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(action);

        /// <summary>
        /// The returned tasks complete once the work has run on the main thread, and for the Func
        /// overloads they carry its result.
        /// </summary>
        public Task InvokeOnMainThreadAsync(Action action) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(action);

        public Task InvokeOnMainThreadAsync(Func<Task> func) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(func);

        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync<T>(func);

        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync<T>(func);
    }
}

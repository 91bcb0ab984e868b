/*
 * Runs work on the main thread. BeginInvokeOnMainThread does not return a task, while the
 * InvokeOnMainThreadAsync overloads return awaitable tasks for plain actions, async functions and
 * value-returning functions.
 */
using System;
using System.Threading.Tasks;

namespace AppCore.Services
{
    public interface IThreadService
    {
        void BeginInvokeOnMainThread(Action action);
        Task InvokeOnMainThreadAsync(Action action);
        Task InvokeOnMainThreadAsync(Func<Task> func);
        Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);
        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func);
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;

namespace AppCore
{
    /// <summary>
    /// Runs an asynchronous callback repeatedly with a fixed wait between runs until stopped,
    /// disposed or, optionally, on the first failure.
    /// </summary>
    public class Timer : IDisposable
    {
        private readonly int _millisecondsToWait;
        private readonly Func<Task> _onTrigger;
        private readonly bool _runImmediately;
        private readonly bool _shouldStopOnException;
        private bool _disposed;
        private CancellationTokenSource _cancellationSource;

        public Timer(int millisecondsToWait, Func<Task> onTrigger, bool runImmediately = true,
                     bool shouldStopOnException = true)
        {
            // The callback is required; the wait length is not checked.
            if (onTrigger == null)
                throw new ArgumentNullException(nameof(onTrigger), "Cannot have a null action in a Timer.");

            _millisecondsToWait = millisecondsToWait;
            _onTrigger = onTrigger;
            _runImmediately = runImmediately;
            _shouldStopOnException = shouldStopOnException;
        }

        /// <summary>
        /// Each Start on a timer that is not running makes a new cancellation source, so IsRunning follows the latest start only;
        /// calling IsRunning before Start throws because the source is still null.
        /// </summary>
        public void Start()
        {
            if (_cancellationSource != null && IsRunning) return;
            _cancellationSource = new CancellationTokenSource();

            // Scheduled on the caller's synchronization context, so callbacks run there, which
            // requires Start to be called where such a context exists.
            Task.Factory.StartNew(async () =>
                                  {
                                      // With runImmediately false the first run waits one
                                      // interval; otherwise it fires at once.
                                      if (!_runImmediately)
                                          await Task.Delay(_millisecondsToWait, _cancellationSource.Token);

                                      while (IsRunning)
                                      {
                                          try
                                          {
                                              await _onTrigger.Invoke();
                                          }
                                          catch
                                          {
                                              // The failure is rethrown only when stopping on it; it ends this
                                              // loop and surfaces only inside the unobserved task.
                                              if (_shouldStopOnException)
                                              {
                                                  Stop();
                                                  throw;
                                              }
                                          }

                                          // Only wait if this method was successful and we are still running
                                          if (IsRunning) await Task.Delay(_millisecondsToWait, _cancellationSource.Token);
                                      }
                                  }, CancellationToken.None, TaskCreationOptions.None,
                                  TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void Stop()
        {
            _cancellationSource?.Cancel();
        }

        /// <summary>
        /// A stopped timer stays stopped until Start creates a fresh source.
        /// </summary>
        public bool IsRunning => !_cancellationSource.IsCancellationRequested;

        /// <summary>
        /// Only the first dispose stops the timer; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Stop();
                }
                _disposed = true;
            }
        }


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}

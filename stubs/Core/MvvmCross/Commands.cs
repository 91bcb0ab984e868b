// Replaces MvvmCross.Commands: synchronous and asynchronous commands, plain and typed (a parameter made
// safe for the type), with CanExecute.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<in T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        void Cancel();
        bool IsRunning { get; }
    }

    public interface IMvxAsyncCommand<in T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter = default);
        void Cancel();
        bool IsRunning { get; }
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Handlers are held by a plain event and run at once on the calling thread; MvvmCross
        /// raises this through its command helper, which by default holds handlers weakly and can
        /// marshal the call to the UI thread.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute();
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public bool CanExecute(T parameter) => CanExecute((object)parameter);

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute(Cast(parameter));
        }

        public void Execute(T parameter) => Execute((object)parameter);

        public void Execute() => Execute(null);

        /// <summary>The parameter as a T; one of another type (a binding's text parameter) is made safe for T.</summary>
        internal static T Cast(object parameter) => parameter == null ? default : parameter is T value ? value : (T)MvvmCross.Binding.Extensions.MvxBindingExtensions.MakeSafeValue(typeof(T), parameter);
    }

    /// <summary>
    /// Runs its task on Execute or ExecuteAsync; unless concurrent executions are allowed, it can't
    /// execute while a run is still going.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private CancellationTokenSource _cancellationTokenSource;
        private int _concurrentExecutions;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => _concurrentExecutions > 0;

        protected CancellationToken CancelToken => _cancellationTokenSource?.Token ?? CancellationToken.None;

        protected abstract bool CanExecuteImpl(object parameter);

        protected abstract Task ExecuteAsyncImpl(object parameter);

        public bool CanExecute(object parameter)
            => (_allowConcurrentExecutions || !IsRunning) && CanExecuteImpl(parameter);

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter) => _ = ExecuteAsync(parameter);

        public void Execute() => Execute(null);

        public void Cancel() => _cancellationTokenSource?.Cancel();

        protected async Task ExecuteAsync(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            if (Interlocked.Increment(ref _concurrentExecutions) == 1)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                RaiseCanExecuteChanged();
            }
            try
            {
                await ExecuteAsyncImpl(parameter).ConfigureAwait(true);
            }
            finally
            {
                if (Interlocked.Decrement(ref _concurrentExecutions) == 0)
                {
                    _cancellationTokenSource = null;
                    RaiseCanExecuteChanged();
                }
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<CancellationToken, Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(_ => execute(), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute();

        protected override Task ExecuteAsyncImpl(object parameter) => _execute(CancelToken);

        public new Task ExecuteAsync(object parameter = null) => base.ExecuteAsync(parameter);
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, CancellationToken, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this((p, _) => execute(p), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute(MvxCommand<T>.Cast(parameter));

        protected override Task ExecuteAsyncImpl(object parameter) => _execute(MvxCommand<T>.Cast(parameter), CancelToken);

        public bool CanExecute(T parameter) => CanExecute((object)parameter);

        public void Execute(T parameter) => Execute((object)parameter);

        public Task ExecuteAsync(T parameter) => base.ExecuteAsync(parameter);
    }
}

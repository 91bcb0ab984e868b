// Replaces MvvmCross's navigation (MvvmCross.Navigation, MvvmCross.Views, MvvmCross.Presenters): the
// navigation service loads the view model and hands the request to the view presenter through the
// view dispatcher; a view model awaited for a result gets it when it is closed.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation.EventArguments
{
    public enum NavigationMode
    {
        None,
        Show,
        Close
    }

    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
        NavigationMode Mode { get; }
        bool Cancel { get; set; }
        CancellationToken CancellationToken { get; }
    }

    public class MvxNavigateEventArgs : EventArgs, IMvxNavigateEventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel, NavigationMode mode, CancellationToken cancellationToken = default)
        {
            ViewModel = viewModel;
            Mode = mode;
            CancellationToken = cancellationToken;
        }

        public IMvxViewModel ViewModel { get; }
        public NavigationMode Mode { get; }
        public bool Cancel { get; set; }
        public CancellationToken CancellationToken { get; }
    }

    public class ChangePresentationEventArgs : EventArgs
    {
        public ChangePresentationEventArgs(MvxPresentationHint hint) => Hint = hint;

        public MvxPresentationHint Hint { get; }
        public bool Result { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>What the platform implements to put view models on screen.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }
}

namespace MvvmCross.Views
{
    public interface IMvxViewDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    /// <summary>Runs the presenter's work on the main thread; a close hint goes to the presenter's Close.</summary>
    public class MvxViewDispatcher : IMvxViewDispatcher
    {
        public MvxViewDispatcher(IMvxViewPresenter presenter) => Presenter = presenter;

        public IMvxViewPresenter Presenter { get; }

        public Task<bool> ShowViewModel(MvxViewModelRequest request)
            => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => Presenter.Show(request));

        public Task<bool> ChangePresentation(MvxPresentationHint hint)
            => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() => hint is MvxClosePresentationHint close
                ? Presenter.Close(close.ViewModelToClose)
                : Presenter.ChangePresentation(hint));
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationCache
    {
    }

    /// <summary>
    /// This cache has no members or storage in this stub, unlike MvvmCross, whose navigation cache
    /// stores values by key.
    /// </summary>
    public class MvxNavigationCache : IMvxNavigationCache
    {
    }

    public interface IMvxNavigationService
    {
        event EventHandler<IMvxNavigateEventArgs> BeforeNavigate;
        event EventHandler<IMvxNavigateEventArgs> AfterNavigate;
        event EventHandler<IMvxNavigateEventArgs> BeforeClose;
        event EventHandler<IMvxNavigateEventArgs> AfterClose;
        event EventHandler<ChangePresentationEventArgs> BeforeChangePresentation;
        event EventHandler<ChangePresentationEventArgs> AfterChangePresentation;

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Navigate(Type viewModelType, object param = null, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);

        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private IMvxViewDispatcher _viewDispatcher;

        public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
        {
            NavigationCache = navigationCache;
            ViewModelLoader = viewModelLoader;
        }

        protected IMvxNavigationCache NavigationCache { get; }

        protected IMvxViewModelLoader ViewModelLoader { get; }

        /// <summary>The platform's dispatcher, taken from the container on first use unless set.</summary>
        public IMvxViewDispatcher ViewDispatcher
        {
            get => _viewDispatcher ?? (_viewDispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>());
            set => _viewDispatcher = value;
        }

        public event EventHandler<IMvxNavigateEventArgs> BeforeNavigate;
        public event EventHandler<IMvxNavigateEventArgs> AfterNavigate;
        public event EventHandler<IMvxNavigateEventArgs> BeforeClose;
        public event EventHandler<IMvxNavigateEventArgs> AfterClose;
        public event EventHandler<ChangePresentationEventArgs> BeforeChangePresentation;
        public event EventHandler<ChangePresentationEventArgs> AfterChangePresentation;

        public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), null, presentationBundle, cancellationToken);

        public virtual async Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel)) { PresentationValues = presentationBundle?.Data };
            request.ViewModelInstance = ViewModelLoader.LoadViewModel(request, param, null);
            return await Navigate(request, request.ViewModelInstance, presentationBundle, cancellationToken).ConfigureAwait(false);
        }

        public virtual async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel)) { PresentationValues = presentationBundle?.Data };
            var viewModel = (IMvxViewModelResult<TResult>)ViewModelLoader.LoadViewModel(request, param, null);
            request.ViewModelInstance = viewModel;
            var closeCompletionSource = new TaskCompletionSource<object>();
            viewModel.CloseCompletionSource = closeCompletionSource;
            if (!await Navigate(request, viewModel, presentationBundle, cancellationToken).ConfigureAwait(false))
                return default;
            try
            {
                return (TResult)await closeCompletionSource.Task.ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                return default;
            }
        }

        public virtual async Task<bool> Navigate(Type viewModelType, object param = null, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModelType) { PresentationValues = presentationBundle?.Data };
            request.ViewModelInstance = param == null
                ? ViewModelLoader.LoadViewModel(request, null)
                : ViewModelLoader.LoadViewModel(request, param, null);
            return await Navigate(request, request.ViewModelInstance, presentationBundle, cancellationToken).ConfigureAwait(false);
        }

        public virtual async Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModel) { PresentationValues = presentationBundle?.Data };
            ViewModelLoader.ReloadViewModel(viewModel, request, null);
            return await Navigate(request, viewModel, presentationBundle, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Every navigation ends here: the before-event, the view model's Initialize, then the presenter.</summary>
        protected virtual async Task<bool> Navigate(MvxViewModelRequest request, IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Show, cancellationToken);
            OnBeforeNavigate(this, args);
            if (args.Cancel)
                return false;
            if (viewModel.InitializeTask?.Task != null)
                await viewModel.InitializeTask.Task.ConfigureAwait(false);
            var shown = await ViewDispatcher.ShowViewModel(request).ConfigureAwait(false);
            if (shown)
                OnAfterNavigate(this, args);
            return shown;
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Close, cancellationToken);
            OnBeforeClose(this, args);
            if (args.Cancel)
                return false;
            var closed = await ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel)).ConfigureAwait(false);
            if (closed)
                OnAfterClose(this, args);
            return closed;
        }

        /// <summary>The result is handed to the awaiting caller before the screen is closed.</summary>
        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return await Close((IMvxViewModel)viewModel, cancellationToken).ConfigureAwait(false);
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
        {
            var args = new ChangePresentationEventArgs(hint);
            BeforeChangePresentation?.Invoke(this, args);
            args.Result = await ViewDispatcher.ChangePresentation(hint).ConfigureAwait(false);
            AfterChangePresentation?.Invoke(this, args);
            return args.Result;
        }

        protected virtual void OnBeforeNavigate(object sender, IMvxNavigateEventArgs e) => BeforeNavigate?.Invoke(sender, e);

        protected virtual void OnAfterNavigate(object sender, IMvxNavigateEventArgs e) => AfterNavigate?.Invoke(sender, e);

        protected virtual void OnBeforeClose(object sender, IMvxNavigateEventArgs e) => BeforeClose?.Invoke(sender, e);

        protected virtual void OnAfterClose(object sender, IMvxNavigateEventArgs e) => AfterClose?.Invoke(sender, e);
    }
}

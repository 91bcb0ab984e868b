/*
 * Extends MvvmCross navigation so each show request can display a loading indicator and check that
 * the target view model has the basket and logged-in user its attributes require. It then waits
 * for the view model's initialisation and, when flagged, for a dialog to finish before showing the
 * view. An AwaitDialogCompletionMessage switches the dialog wait on, and
 * SignalDialogExecutionComplete releases it. After a successful show, the view model's
 * OnSuccessfulNavigation runs once the indicator is hidden.
 */
using System;
using System.Threading.Tasks;
using AppCore.Extensions;
using AppCore.Presentation;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Base;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace AppCore.Services
{
    public class OloNavigationService : MvxNavigationService
    {
        const int LoadingIndicatorWaitTime = 500;
        /// <summary>
        /// Bundle key whose value replaces the default loading message.
        /// </summary>
        const string LoadingMessageKey = "LoadingMessage";

        /// <summary>
        /// Holding the token keeps the messenger subscription alive, because MvvmCross drops a
        /// subscription once its token is collected.
        /// </summary>
        MvxSubscriptionToken _dialogAwaitToken;
        readonly IMvxMessenger _dialogAwaitMessenger;
        /// <summary>
        /// A new source is created for each navigation that waits, and
        /// SignalDialogExecutionComplete completes the latest one.
        /// </summary>
        TaskCompletionSource<bool> _dialogExecutionCompletionSource;
        readonly ILoadingIndicator _loadingIndicator;

        public virtual bool ShouldAwaitDialogCompletion { get; set; }

        public OloNavigationService(IMvxViewModelLoader viewModelLoader,
            ILoadingIndicator loadingIndicator)
            : base(new MvxNavigationCache(), viewModelLoader)
        {
            _loadingIndicator = loadingIndicator;
            _dialogAwaitMessenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // After this message arrives, navigations wait until SignalDialogExecutionComplete
            // clears the flag.
            _dialogAwaitToken = _dialogAwaitMessenger.Subscribe<AwaitDialogCompletionMessage>(msg => ShouldAwaitDialogCompletion = true);
        }

        protected override async Task<bool> Navigate(MvxViewModelRequest request, IMvxViewModel viewModel, IMvxBundle presentationBundle = null, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            var viewModelBase = viewModel as ViewModelBase;

            // The message comes from the view model's language text unless the bundle supplies
            // one. It is null when the view model is not a ViewModelBase.
            var loadingMessage = viewModelBase?.Language.GetText("DefaultLoadingMessage");
            if (presentationBundle?.Data != null && presentationBundle.Data.ContainsKey(LoadingMessageKey))
            {
                loadingMessage = presentationBundle.Data[LoadingMessageKey];
            }

            // View models marked DoesNotRequireLoading skip the indicator. The same message is
            // passed when hiding, so show and hide calls pair up.
            var loadingIndicatorShown = !viewModel.HasAttribute<DoesNotRequireLoadingAttribute>();
            if (loadingIndicatorShown) _loadingIndicator.ShowIndicator(this, loadingMessage);

            var args = new MvxNavigateEventArgs(viewModel, NavigationMode.Show, cancellationToken);
            OnBeforeNavigate(this, args);
            
            // If a before-navigate handler cancels or CanLoad refuses, the indicator is hidden and
            // false is returned without showing anything.
            if (args.Cancel || !CanLoad(viewModelBase))
            {
                if (loadingIndicatorShown) _loadingIndicator.HideIndicator(this, loadingMessage);
                return false;
            }

            var successfulLoad = false;
            try
            {
                // Because of ConfigureAwait(false), the rest of the method may continue off the
                // calling thread.
                if (viewModel.InitializeTask?.Task != null) await viewModel.InitializeTask.Task.ConfigureAwait(false);

                if (ShouldAwaitDialogCompletion)
                {
                    _dialogExecutionCompletionSource = new TaskCompletionSource<bool>();
                    // Blocks this navigation until SignalDialogExecutionComplete sets the result.
                    await _dialogExecutionCompletionSource.Task;
                }
                
                // viewModelBase is non-null here because CanLoad refuses null. The view is shown
                // only if the view model reports a successful load.
                if (viewModelBase.LoadingSuccessful && await ViewDispatcher.ShowViewModel(request))
                {
                    OnAfterNavigate(this, args);
                    successfulLoad = true;
                }
            }
            finally
            {
                // Hiding in finally removes the indicator even when initialisation or showing
                // throws.
                if (loadingIndicatorShown) _loadingIndicator.HideIndicator(this,loadingMessage);
            }
            // Runs only when the view was shown, and after the indicator is hidden.
            if (successfulLoad) await viewModelBase.OnSuccessfulNavigation();
            
            return successfulLoad;
        }

        public void SignalDialogExecutionComplete()
        {
            ShouldAwaitDialogCompletion = false;
            // The null check and TrySetResult let this be called when no wait is pending or the
            // wait has already ended.
            _dialogExecutionCompletionSource?.TrySetResult(true);
        }

        bool CanLoad(ViewModelBase viewModel)
        {
            // For example, a view model marked BasketRequired with no CurrentBasket is refused, as
            // is one marked UserRequired while no user is logged in.
            if (viewModel == null) return false;

            if (viewModel.CurrentBasket == null && viewModel.HasAttribute<BasketRequiredAttribute>())
            {
                return false;
            }

            if (!viewModel.StateManager.IsUserLoggedIn && viewModel.HasAttribute<UserRequiredAttribute>())
            {
                return false;
            }

            return true;
        }
    }
}

/*
 * Provides the shared base for the app's view models. It resolves any service not passed in from
 * the MvvmCross IoC container, times the initial load and publishes a load-time metric, and turns
 * basket and user change messages into property changes. Work runs through SafeOperation, which
 * toggles an optional busy flag, shows or silently logs failures, resets the session on an
 * expired-session API error and hands success results to ProcessOperationResult, which ends by
 * publishing a CommandFinishedMessage for the pending CurrentCommand. Sub view models return
 * results by message: ShowSubViewModel registers a GUID message id and a one-shot subscription,
 * and the child's ReturnResult closes it and publishes a SubNavigationResultMessage carrying that
 * id. Dispose drops the messenger subscriptions taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Commands;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Extensions;
using AppCore.Instrumentation.Metrics;
using AppCore.Logging;
using AppCore.Messaging.Messages;
using AppCore.Presentation;
using AppCore.Services;
using AppCore.ViewModels.Adapters;
using AppCore.ViewModels.Annotations;
using AppCore.ViewModels.Checkout;
using AppCore.ViewModels.Feedback;
using AppCore.ViewModels.Generic;
using AppCore.ViewModels.User;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MibeRex.Entities;
using MibeRex.Exceptions;
using MibeRex.Responses;
using Xamarin.Essentials;

namespace AppCore.ViewModels.Base
{
    public abstract class ViewModelBase : MvxViewModel, IDisposable, ILanguageProvider, IAccessibilityManagerProvider
    {
        /// <summary>
        /// Result code sent with CommandFinishedMessage when a command ends without error.
        /// </summary>
        public const int NoError = 0;
        /// <summary>
        /// Default failure code (-1), used by the error paths, the validation failures and the
        /// obsolete reporting overloads.
        /// </summary>
        public const int GeneralError = -1;
        /// <summary>
        /// Token of the one pending sub view model result subscription; each ShowSubViewModel call
        /// drops the previous one before subscribing again.
        /// </summary>
        private MvxSubscriptionToken _subViewModelToken;
        private MvxSubscriptionToken _basketToken;
        private MvxSubscriptionToken _userToken;
        /// <summary>
        /// Message id this instance received as a sub view model through InitSubViewModel;
        /// ReturnResult does nothing while it is null or whitespace.
        /// </summary>
        private string _subViewModelMessageId;
        /// <summary>
        /// Created only when the constructor starts in the loading state, so view models marked
        /// DoesNotRequireLoading never publish a load-time metric.
        /// </summary>
        private readonly Stopwatch _loadingStopwatch;
        private bool _isLoading;
        /// <summary>
        /// Raised from the finally block of SafeOperation, so it also fires after an errorHandler
        /// has taken over an exception.
        /// </summary>
        public event EventHandler<SafeOperationCompletedEventArgs> SafeOperationCompleted;

        /// <summary>
        /// Property initializers run before the constructor body, so these two come from the
        /// container even when every other dependency is injected.
        /// </summary>
        public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        public ILoadingIndicator LoadingIndicator { get; } = Mvx.IoCProvider.Resolve<ILoadingIndicator>();
        /// <summary>
        /// Message ids of sub view models opened here whose result is still awaited. Result
        /// messages reach every subscriber on the messenger, so this list is what filters out
        /// results meant for other view models.
        /// </summary>
        internal IList<string> OpenMessageSubscriptions = new List<string>();


        protected ViewModelBase(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            IMvxLanguageBinder languageBinder = null,
            IAccessibilityManager accessibilityManager = null,
            IStateManager stateManager = null,
            IDialogInputService inputService = null,
            IPermissionsService permissionsService = null,
            IThreadService threadService = null,
            ILoginProviderService loginProviderService = null)
        {
            // Optional dependencies fall back to the container, so callers may pass them in or
            // leave them null.
            Language = languageBinder ?? Mvx.Resolve<IMvxLanguageBinder>();
            // A view model starts in the loading state unless its class carries
            // DoesNotRequireLoadingAttribute. LoadingSuccessful starts as the opposite, so marked
            // view models count as loaded at once, while others stay unsuccessful until
            // InitResultSuccess runs.
            IsLoading = !this.HasAttribute<DoesNotRequireLoadingAttribute>();
            LoadingSuccessful = !IsLoading;
            if (IsLoading)
                _loadingStopwatch = Stopwatch.StartNew();
            Logger = logger;
            Configuration = configuration;
            Messenger = messenger;
            BasketService = basketService;
            UserService = userService;
            AnalyticsEngine = analyticsEngine;
            AccessibilityManager = accessibilityManager ?? Mvx.Resolve<IAccessibilityManager>();
            StateManager = stateManager ?? Mvx.Resolve<IStateManager>();
            InputService = inputService ?? Mvx.Resolve<IDialogInputService>();
            PermissionsService = permissionsService ?? Mvx.Resolve<IPermissionsService>();
            ThreadService = threadService ?? Mvx.IoCProvider.Resolve<IThreadService>();
            LoginProviderService = loginProviderService ?? Mvx.IoCProvider.Resolve<ILoginProviderService>();
            // The service is resolved only for this configured provider; otherwise FlyBuyService
            // stays null and ProcessFlyBuyRedemptionCodeAsync returns at once.
            if (Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy)
                FlyBuyService = Mvx.Resolve<IFlyBuyService>();

            // MvvmCross keeps a default subscription alive only while its token is referenced, so
            // the tokens are held in fields until Dispose unsubscribes them.
            _basketToken = Messenger.Subscribe<BasketChangedMessage>(msg =>
            {
                // CurrentBasket reads straight through to BasketService, so raising the change is
                // all bindings need to show the new basket.
                RaisePropertyChanged(() => CurrentBasket);
            });
            _userToken = Messenger.Subscribe<UserChangedMessage>(msg =>
            {
                // The property notification goes out before the OnUserChanged hook, so an override
                // runs after bindings have been told about the new user.
                RaisePropertyChanged(() => CurrentUser);
                OnUserChanged();
            });
        }

        public ILogger Logger { get; private set; }

        public IMvxMessenger Messenger { get; private set; }

        protected IBasketService BasketService { get; private set; }

        protected IUserService UserService { get; private set; }

        public IAppConfiguration Configuration { get; private set; }

        public IMvxLanguageBinder Language { get; private set; }

        public IAnalyticsDispatcher AnalyticsEngine { get; private set; }

        public IAccessibilityManager AccessibilityManager { get; private set; }

        public IStateManager StateManager { get; private set; }
        public IDialogInputService InputService { get; private set; }

        public IPermissionsService PermissionsService { get; private set; }
        
        public IThreadService ThreadService { get; private set; }

        public IFlyBuyService FlyBuyService { get; private set; }
        public ILoginProviderService LoginProviderService { get; private set; }
        
        /// <summary>
        /// Reads through to UserService on each access, so the value is never cached here.
        /// </summary>
        public bool UserIsThirdPartyAuthenticated => UserService.UserIsThirdPartyAuthenticated;

        public event EventHandler LoadingComplete;
        
        /// <summary>
        /// Every exception from the analytics dispatcher is swallowed, so logging an event cannot
        /// break the caller's flow.
        /// </summary>
        public void LogEvent(string category, string action, string label = "", decimal? value = null)
        {
            try
            {
                AnalyticsEngine.LogEvent(category, action, label, value);
            }
            catch { }
        }

        public Basket CurrentBasket
        {
            get { return BasketService.CurrentBasket; }
        }
        
        /// <summary>
        /// True only while BasketService holds a current basket.
        /// </summary>
        public bool DoesBasketExist => CurrentBasket != null;
        
        public Data.Entities.User CurrentUser
        {
            get { return UserService.CurrentUser; }
        }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes.
        /// </summary>
        public virtual bool IsLoading
        {
            get => _isLoading;
            protected set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// Set by InitResultError and InitResultSuccess, and once in the constructor from the
        /// initial loading state.
        /// </summary>
        public bool LoadingSuccessful { get; protected set; }

        /// <summary>
        /// The indicator is keyed by this view model, so ShowLoadingIndicator and
        /// HideLoadingIndicator calls must pass the same instance and message.
        /// </summary>
        protected void ShowLoadingIndicator(string message)
        {
            LoadingIndicator.ShowIndicator(this, message);
        }

        protected void HideLoadingIndicator(string message)
        {
            LoadingIndicator.HideIndicator(this, message);
        }

        /// <summary>
        /// Ends the loading phase. It clears IsLoading and raises LoadingComplete only on success.
        /// When the constructor started a stopwatch, it stops it and publishes the elapsed time
        /// with the outcome; a view model that fails after 850 ms publishes a metric of 850 with
        /// successful false. A second call publishes again with the same stopped time.
        /// </summary>
        protected void FinishedLoading(bool successful)
        {
            IsLoading = false;
            if (successful)
                LoadingComplete?.Invoke(this, EventArgs.Empty);
            if (_loadingStopwatch != null)
            {
                _loadingStopwatch.Stop();
                var metric = new ViewModelLoadTimeMetric(GetType(), _loadingStopwatch.ElapsedMilliseconds, successful);
                LogMetric(metric);
            }
        }

        /// <summary>
        /// Error path for initialization: marks loading as failed, finishes loading and reports the
        /// exception to the user. Returning true fits SafeOperation's errorHandler, which then only
        /// finishes the current command with GeneralError instead of reporting the exception a
        /// second time.
        /// </summary>
        protected virtual bool InitResultError(Exception ex)
        {
            LoadingSuccessful = false;
            FinishedLoading(false);
            ReportError(new ExceptionMessagePayload(ex));
            return true;
        }

        /// <summary>
        /// Success counterpart that fits SafeOperation's onSuccess. It marks loading successful and
        /// returns OperationResult.NoMessage() for ProcessOperationResult to handle.
        /// </summary>
        protected virtual OperationResult InitResultSuccess()
        {
            LoadingSuccessful = true;
            FinishedLoading(true);
            return OperationResult.NoMessage();
        }

        public virtual void OnResume()
        {
        }

        /// <summary>
        /// Hook for subclasses; the base does no work and completes at once.
        /// </summary>
        public virtual Task OnSuccessfulNavigation() => Task.CompletedTask;

        /// <summary>
        /// Metrics leave as messenger messages with this view model as sender; nothing is recorded
        /// here.
        /// </summary>
        internal void LogMetric(TimedMetricBase timedMetric) => Messenger.Publish(new MetricMessage(this, timedMetric));

        protected virtual void OnUserChanged()
        {
        }

        /// <summary>
        /// Opens TSubViewModel and hands its result to onResultTask, at most once. A fresh GUID
        /// goes into parameters.MessageId and OpenMessageSubscriptions; the child sends it back
        /// with its result through ReturnResult. Returns the navigation outcome. On a failed
        /// navigation the subscription and the id are removed, so no stale callback is left behind.
        /// </summary>
        protected internal async Task<bool> ShowSubViewModel<TSubViewModel, TResult, TParameters>(TParameters parameters, Func<TResult, Task> onResultTask, Dictionary<string, string> presentationValues = null)
            where TSubViewModel : ViewModelBase, IReturn<TResult>, IMvxViewModel<TParameters>
            where TParameters : SubViewModelParametersBase
        {
            // Replaces any earlier pending result subscription, so only the most recently opened
            // sub view model's result reaches a callback.
            UnsubscribeSubViewModelToken();
            
            // Subscribed before navigating so a result cannot arrive before the handler exists;
            // the handler runs on the main thread.
            _subViewModelToken = Messenger.SubscribeOnMainThread<SubNavigationResultMessage>(async msg =>
            {
                // Results published for ids that this instance never opened are ignored.
                if (!OpenMessageSubscriptions.Contains(msg.MessageId))
                    return;

                // Unsubscribing before the callback matters: if the callback opens another sub
                // view model, unsubscribing afterwards would remove that new subscription.
                UnsubscribeSubViewModelToken();
                OpenMessageSubscriptions.Remove(msg.MessageId);
                
                if (onResultTask != null)
                    await onResultTask((TResult) msg.Result);
            });

            // The id is a new GUID string for each call, so two openings of the same sub view
            // model never share an id.
            parameters.MessageId = Guid.NewGuid().ToString();
            OpenMessageSubscriptions.Add(parameters.MessageId);
            var success = await NavigationService.Navigate<TSubViewModel, TParameters>(parameters, new MvxBundle(presentationValues));
            if (!success)
            {
                UnsubscribeSubViewModelToken();
                OpenMessageSubscriptions.Remove(parameters.MessageId);
            }

            return success;
        }

        /// <summary>
        /// Same flow as the task-based overload, but with a synchronous callback. onResultAction is
        /// called without a null check, so a callback is required.
        /// </summary>
        protected internal async Task<bool> ShowSubViewModel<TSubViewModel, TResult, TParameters>(
            TParameters parameters, Action<TResult> onResultAction, Dictionary<string, string> presentationValues = null)
            where TSubViewModel : ViewModelBase, IReturn<TResult>, IMvxViewModel<TParameters>
            where TParameters : SubViewModelParametersBase
        {
            UnsubscribeSubViewModelToken();

            _subViewModelToken = Messenger.SubscribeOnMainThread<SubNavigationResultMessage>(msg =>
            {
                if (!OpenMessageSubscriptions.Contains(msg.MessageId))
                    return;

                UnsubscribeSubViewModelToken();
                OpenMessageSubscriptions.Remove(msg.MessageId);
                
                onResultAction((TResult) msg.Result);
            });

            parameters.MessageId = Guid.NewGuid().ToString();
            OpenMessageSubscriptions.Add(parameters.MessageId);
            var success = await NavigationService.Navigate<TSubViewModel, TParameters>(parameters, new MvxBundle(presentationValues));
            if (!success)
            {
                UnsubscribeSubViewModelToken();
                OpenMessageSubscriptions.Remove(parameters.MessageId);
            }

            return success;
        }

        /// <summary>
        /// Adds the __START_MODAL_STACK__ presentation hint before navigating. A dictionary passed
        /// in by the caller is changed in place, and one that already holds that key makes Add
        /// throw ArgumentException.
        /// </summary>
        protected internal async Task ShowPopupViewModel<TViewModel, TParameters>(TParameters parameters, Dictionary<string, string> presentationValues = null)
            where TViewModel : ViewModelBase, IMvxViewModel<TParameters>
        {
            if (presentationValues == null)
                presentationValues = new Dictionary<string, string>();
            presentationValues.Add("__START_MODAL_STACK__", "");
            await NavigationService.Navigate<TViewModel, TParameters>(parameters, new MvxBundle(presentationValues));
        }

        /// <summary>
        /// A new command is built on every read. It navigates only if a basket exists when it
        /// executes, not when it was read.
        /// </summary>
        public MvxAsyncCommand ViewCurrentBasketCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    if (CurrentBasket != null)
                        await NavigationService.Navigate<BasketViewModel>();
                });
            }
        }

        // Override to have this automatically viewable in a button
        public virtual ICommand CancelCommand => CloseCommand;
        
        /// <summary>
        /// Like the other command properties, a new command is built on every read.
        /// </summary>
        public IMvxAsyncCommand CloseCommand => new MvxAsyncCommand(async () =>
        {
            await NavigationService.Close(this);
        });

        /// <summary>
        /// Routes the close through the main thread with Xamarin.Essentials, for callers that
        /// execute the command off the UI thread.
        /// </summary>
        public ICommand CloseCommandOnMainThread => new MvxAsyncCommand(async () =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await NavigationService.Close(this));
        });
        
        /// <summary>
        /// Passes this view model's own type to ClearModalStack.
        /// </summary>
        public IMvxAsyncCommand ClearModalStackCommand => new MvxAsyncCommand(async () =>
        {
            await ClearModalStack(GetType());
        });
        
        /// <summary>
        /// Command whose completion is still pending. PublishCommandFinishedMessage reports it once
        /// and then clears it, so later finish calls do nothing until a command sets it again.
        /// </summary>
        public ICommand CurrentCommand { get; protected set; }

        /// <summary>
        /// Sends the __CLEAR_STACK__ hint for the presenter. The navigation task is not awaited, so
        /// this returns before navigation finishes and its failures never reach the caller.
        /// </summary>
        protected void ClearStackAndShowViewModel(Type viewModelType, object parameterValues = null)
        {
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                { "__CLEAR_STACK__", "" }
            });
            NavigationService.Navigate(viewModelType, parameterValues, presentationBundle);
        }

        /// <summary>
        /// Awaited variant; SafeOperation uses it with null parameters to return to HomeViewModel
        /// after an expired session.
        /// </summary>
        protected async Task ClearStackAndShowViewModel<TViewModel, TParameters>(TParameters parameterValues = null) where TViewModel : IMvxViewModel<TParameters>
            where TParameters : class
        {
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                { "__CLEAR_STACK__", "" }
            });
            await NavigationService.Navigate<TViewModel, TParameters>(parameterValues, presentationBundle);
        }
        
        /// <summary>
        /// Sends the __IN_PLACE__ hint; as with the non-generic ClearStackAndShowViewModel, the
        /// navigation task is not awaited.
        /// </summary>
        protected void ShowViewModelBackOrInPlace(Type viewModelType, object parameterValues = null)
        {
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                { "__IN_PLACE__", "" }
            });
            NavigationService.Navigate(viewModelType, parameterValues, presentationBundle);
        }
        
        protected async Task ShowViewModelBackOrInPlace<TViewModel, TParameters>(TParameters parameterValues = default)
            where TViewModel : IMvxViewModel<TParameters>
        {
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                { "__IN_PLACE__", "" }
            });
            await NavigationService.Navigate<TViewModel, TParameters>(parameterValues, presentationBundle);
        }

        /// <summary>
        /// Navigates to this same instance with the __CLEAR_MODAL_STACK__ hint, leaving it to the
        /// presenter to act on the hint.
        /// </summary>
        protected async Task ClearModalStack(Type viewModelType, object parameterValues = null)
        {
            var presentationBundle = new MvxBundle(new Dictionary<string, string>
            {
                { "__CLEAR_MODAL_STACK__", "" }
            });
            await NavigationService.Navigate(this, presentationBundle);
        }

        /// <summary>
        /// Routes through the overload below with PublishCommandFinishedMessage as the after-close
        /// action. Dismissing the error therefore also finishes the current command with
        /// afterCloseId, which defaults to GeneralError.
        /// </summary>
        [Obsolete("Use ReportError(ExceptionMessagePayload, bool) instead")]
        internal void ReportError(Exception exception, bool suppressUserError = false, bool usePresentingViewControllerForAlerts = false, int afterCloseId = ViewModelBase.GeneralError)
        {
            ReportError(exception, PublishCommandFinishedMessage, suppressUserError, usePresentingViewControllerForAlerts, afterCloseId);
        }

        [Obsolete("Use ReportError(ExceptionMessagePayload, bool) instead")]
        internal void ReportError(Exception exception, Action<int> afterCloseAction, bool suppressUserError = false, bool usePresentingViewControllerForAlerts = false, int afterCloseId = ViewModelBase.GeneralError)
        {
            // NetworkCircuitBreakerException is always reported, even when suppressed. Any other
            // suppressed error runs the after-close action at once with afterCloseId and is only
            // logged.
            var payload = new ExceptionMessagePayload(exception, afterCloseAction, null, afterCloseId);
            if (!suppressUserError || payload.Exception is NetworkCircuitBreakerException)
            {
                ReportError(payload);
            }
            else
            {
                afterCloseAction?.Invoke(afterCloseId);
                Logger.Error(exception);
            }
        }
        
        /// <summary>
        /// Does the after-close work without showing a dialog: runs the payload's action with its
        /// id, awaits its after-close task, then logs the exception.
        /// </summary>
        internal async Task ReportSilentError(ExceptionMessagePayload payload)
        {
            payload?.AfterCloseAction?.Invoke(payload.Id);
            if (payload?.AfterCloseTask != null)
                await payload?.AfterCloseTask();
            Logger.Error(payload.Exception);
        }

        /// <summary>
        /// ExceptionMessagePayload is published through the same UserMessage path as plain info,
        /// and the exception is logged as well.
        /// </summary>
        public void ReportError(ExceptionMessagePayload payload)
        {
            ReportInfo(payload);
            Logger.Error(payload.Exception);
        }

        /// <summary>
        /// Only publishes a UserMessage with this view model as sender; nothing is displayed here.
        /// </summary>
        public void ReportInfo(UserMessagePayload payload) => Messenger.Publish(new UserMessage(this, payload));
        
        /// <summary>
        /// Also tells the accessibility focus setter which command finished. It then clears
        /// CurrentCommand, so the same command is never reported twice.
        /// </summary>
        protected void PublishCommandFinishedMessage(int commandResultCode = ViewModelBase.NoError)
        {
            if (CurrentCommand != null)
            {
                var message = new CommandFinishedMessage(this, CurrentCommand, commandResultCode);
                Messenger.Publish(message);
                AccessibilityManager.FocusSetter.PublishCommandFinished(message);
                CurrentCommand = null;
            }
        }

        /// <summary>
        /// The failure's callback finishes the current command with errorCode, so a failed
        /// validation still ends the pending command. languageParams fill the localized text.
        /// </summary>
        public CommandValidationResult CommandValidationLocalizedFailure(string languageCode, int errorCode = GeneralError, params object[] languageParams)
        {
            return CommandValidationResult.Failure(Language.GetText(languageCode, languageParams), _ => PublishCommandFinishedMessage(errorCode));
        }

        public CommandValidationResult CommandValidationFailure(string message, int errorCode = GeneralError)
        {
            return CommandValidationResult.Failure(message, _ => PublishCommandFinishedMessage(errorCode));
        }

        /// <summary>
        /// Legacy wrapper that reports with GeneralError as the payload id.
        /// </summary>
        [Obsolete("Use ReportInfo(UserMessagePayload, bool) instead")]
        public void ReportInfo(string message, Action<int> finishAction = null, bool usePresentingViewControllerForAlerts = false)
        {
            ReportInfo(new UserMessagePayload(message, finishAction, null, ViewModelBase.GeneralError, usePresentingViewControllerForAlerts));
        }

        /// <summary>
        /// Takes a Task that has already started, so the work may begin, or even fail, before the
        /// busy flag is set; its exception surfaces at the await.
        /// </summary>
        [Obsolete("Use SafeOpeartion(Func<Task> ...) instead")]
        protected async Task SafeOperation(
            Task operation,
            Expression<Func<bool>> operationFlag = null,
            bool suppressUserError = false,
            Func<Exception, bool> errorHandler = null,
            Func<OperationResult> onSuccess = null,
            Func<Task<OperationResult>> onSuccessAsync = null,
            bool usePresentingViewControllerForAlerts = false)
        {
            // operationFlag is a lambda such as () => SomeFlag. Only a plain property access is
            // recognized, and the value is set by reflection on this instance, so the property
            // must belong to this object and have a setter.
            var memberSelectorExpression = operationFlag?.Body as MemberExpression;
            var property = memberSelectorExpression?.Member as PropertyInfo;
            // Any other expression shape, or no flag at all, turns flag setting into a no-op
            // instead of an error.
            Action<bool> setOperationFlag = (isInProgress) =>
            {
                if (operationFlag == null || memberSelectorExpression == null || property == null)
                    return;
                property.SetValue(this, isInProgress, null);
            };

            var successful = true;
            try
            {
                setOperationFlag(true);
                await operation;
            }
            catch (Exception ex)
            {
                successful = false;
                // An errorHandler that returns true takes over: nothing is shown or logged here,
                // and the command finishes with GeneralError. The return still runs the finally
                // block, which clears the flag and raises SafeOperationCompleted with successful
                // false.
                if (errorHandler != null && errorHandler(ex))
                {
                    PublishCommandFinishedMessage(ViewModelBase.GeneralError);
                    return;
                }
                
                // The after-close action is PublishCommandFinishedMessage. The command finishes
                // when that action is invoked for a shown error, and at once for a suppressed one.
                var exceptionPayload = new ExceptionMessagePayload(ex, PublishCommandFinishedMessage);
                if (!suppressUserError || ex is NetworkCircuitBreakerException)
                    ReportError(exceptionPayload);
                else
                    await ReportSilentError(exceptionPayload);

                // An expired session closes the basket, clears the user and replaces the stack
                // with HomeViewModel. This happens after the error was published.
                var apiError = ex as MellaniaApiException;
                if (apiError != null && apiError.Error.Code == ErrorCode.SessionExpired)
                {
                    BasketService.CloseBasket();
                    UserService.ClearUser();
                    await this.ClearStackAndShowViewModel<HomeViewModel, HomeViewModel.NavigationParameters>(null);
                }
            }
            finally
            {
                // Runs on both success and failure, so the busy flag is cleared after an exception
                // too.
                setOperationFlag(false);
                if (successful)
                {
                    // onSuccess takes precedence; onSuccessAsync runs only when onSuccess is
                    // absent or returns null. A null final result still reaches
                    // ProcessOperationResult, which then finishes the command with NoError.
                    var operationResult = onSuccess?.Invoke();
                    if (operationResult == null && onSuccessAsync != null)
                        operationResult = await onSuccessAsync();
                    await ProcessOperationResult(operationResult);
                }

                SafeOperationCompleted?.Invoke(this, new SafeOperationCompletedEventArgs(property?.Name, successful));
            }
        }
        
        /// <summary>
        /// Preferred overload. The delegate is invoked inside the try, so synchronous throws are
        /// caught as well, and the busy flag is set before any work starts. Error and success
        /// handling match the Task overload.
        /// </summary>
        protected async Task SafeOperation(
            Func<Task> operation,
            Expression<Func<bool>> operationFlag = null,
            bool suppressUserError = false,
            Func<Exception, bool> errorHandler = null,
            Func<OperationResult> onSuccess = null,
            Func<Task<OperationResult>> onSuccessAsync = null,
            bool usePresentingViewControllerForAlerts = false)
        {
            var memberSelectorExpression = operationFlag?.Body as MemberExpression;
            var property = memberSelectorExpression?.Member as PropertyInfo;
            Action<bool> setOperationFlag = (isInProgress) =>
            {
                if (operationFlag == null || memberSelectorExpression == null || property == null)
                    return;
                property.SetValue(this, isInProgress, null);
            };

            var successful = true;
            try
            {
                setOperationFlag(true);
                await operation();
            }
            catch (Exception ex)
            {
                successful = false;
                if (errorHandler != null && errorHandler(ex))
                {
                    PublishCommandFinishedMessage(ViewModelBase.GeneralError);
                    return;
                }
                
                var exceptionPayload = new ExceptionMessagePayload(ex, PublishCommandFinishedMessage);
                if (!suppressUserError || ex is NetworkCircuitBreakerException)
                    ReportError(exceptionPayload);
                else
                    await ReportSilentError(exceptionPayload);

                var apiError = ex as MellaniaApiException;
                if (apiError != null && apiError.Error.Code == ErrorCode.SessionExpired)
                {
                    BasketService.CloseBasket();
                    UserService.ClearUser();
                    await this.ClearStackAndShowViewModel<HomeViewModel, HomeViewModel.NavigationParameters>(null);
                }
            }
            finally
            {
                setOperationFlag(false);
                if (successful)
                {
                    var operationResult = onSuccess?.Invoke();
                    if (operationResult == null && onSuccessAsync != null)
                        operationResult = await onSuccessAsync();
                    await ProcessOperationResult(operationResult);
                }

                SafeOperationCompleted?.Invoke(this, new SafeOperationCompletedEventArgs(property?.Name, successful));
            }
        }
        
        /// <summary>
        /// For work whose failure the user need not see. Errors go to errorHandler, whose return
        /// value is ignored, and are logged; nothing is published and no command is finished.
        /// onSuccess runs inside the try, so an exception it throws is handled as a failure.
        /// </summary>
        protected async Task BackgroundSafeOperation(Task operation, Func<Exception, bool> errorHandler = null, Action onSuccess = null)
        {
            try
            {
                await operation;
                onSuccess?.Invoke();
            }
            catch (Exception ex)
            {
                errorHandler?.Invoke(ex);
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Turns a success result into the command finish. With no result, or one that displays
        /// nothing, it finishes at once and then awaits any after-close task. Otherwise
        /// finishAction and the after-close task travel in an error or info payload, so the command
        /// finishes only when that payload's action is invoked.
        /// </summary>
        private async Task ProcessOperationResult(OperationResult result)
        {
            // Whenever a result exists, its ResultCode overrides the code passed in. A
            // non-displayed result with ResultCode 3 therefore runs its AfterCloseAction and
            // finishes with 3, even though NoError is passed below.
            Action<int> finishAction = resultCode =>
            {
                result?.AfterCloseAction?.Invoke();
                PublishCommandFinishedMessage(result == null ? resultCode : result.ResultCode);
            };
            
            if (result == null || !result.DisplayMessage)
            {
                finishAction(ViewModelBase.NoError);
                if (result?.AfterCloseTask != null)
                    await result.AfterCloseTask();
                return;
            }
            
            // A result carrying an exception is reported and logged as an error; otherwise its
            // Message is shown as info. Both use ResultCode as the payload id.
            if (result.Exception != null)
            {
                var payload = new ExceptionMessagePayload(result.Exception, finishAction, result.AfterCloseTask, result.ResultCode);
                ReportError(payload);
            }
            else
            {
                var payload = new UserMessagePayload(result.Message, finishAction, result.AfterCloseTask, result.ResultCode);
                ReportInfo(payload);
            }
        }

        /// <summary>
        /// Builds a command that validates before executing, with ReportInfo passed in as the way
        /// to report a failed validation.
        /// </summary>
        protected IMvxAsyncCommand<object> AsyncValidatedCommand(Func<object, CancellationToken, Task> execute, Func<CommandValidationResult> validate, Func<object, bool> canExecute = null)
        {
            return new ValidatedAsyncCommand<object>(execute, validate, ReportInfo, canExecute);
        }

        protected IMvxAsyncCommand<T> AsyncValidatedCommand<T>(Func<T, CancellationToken, Task> execute, Func<CommandValidationResult> validate, Func<T, bool> canExecute = null)
        {
            return new ValidatedAsyncCommand<T>(execute, validate, ReportInfo, canExecute);
        }
        
        /// <summary>
        /// Must be called by a sub view model with the parameters it was opened with; without it
        /// ReturnResult returns without doing anything.
        /// </summary>
        protected void InitSubViewModel(SubViewModelParametersBase parameters)
        {
            _subViewModelMessageId = parameters.MessageId;
        }

        /// <summary>
        /// Closes this sub view model and publishes its result under the stored id. It returns
        /// without closing or publishing when no id is stored, when this type has no return
        /// interface, or when the result does not fit the interface's type argument. With a type
        /// argument of bool, ReturnResult(true) publishes, while ReturnResult(null) or
        /// ReturnResult("yes") does nothing.
        /// </summary>
        protected internal async Task ReturnResult(object result)
        {
            if (string.IsNullOrWhiteSpace(_subViewModelMessageId))
                return;

            var returnInterface = this.ReturnInterface();
            
            if (returnInterface == null)
                return;
            
            // The first generic argument of the return interface is the result type the parent's
            // callback casts to.
            var underlyingType = returnInterface.GenericTypeArguments.First();
            var underlyingTypeInfo = underlyingType.GetTypeInfo(); 

            if ((result == null && underlyingTypeInfo.IsValueType) || (result != null && !underlyingTypeInfo.IsAssignableFrom(result.GetType().GetTypeInfo())))
                return;

            // The close is awaited before publishing, so the parent's callback runs after this
            // view model is dismissed.
            await NavigationService.Close(this);
            var message = new SubNavigationResultMessage(this, _subViewModelMessageId, result);
            Messenger.Publish(message);
        }

        /// <summary>
        /// Only an order whose status is exactly "pending manual fire" is handled; any other status
        /// gives a no-message result. If the vendor allows a handoff choice, the choice screen
        /// opens with the order id and nothing is fired here. Otherwise the order is fired at once
        /// with no delivery mode and no custom fields.
        /// </summary>
        protected async Task<OperationResult> BeginManualFireOrder(OrderStatus order, Restaurant vendor)
        {
            if (order.Status != "pending manual fire")
                return OperationResult.NoMessage();

            if (vendor.AllowHandoffChoiceAtManualFire)
            {
                await NavigationService.Navigate<ManualFireHandoffChoicesViewModel, ManualFireHandoffChoicesViewModel.NavigationParameters>(
                    new ManualFireHandoffChoicesViewModel.NavigationParameters(order.Id));
                return OperationResult.NoMessage();
            }
            return await FinishManualFireOrder(order, null, null);
        }

        /// <summary>
        /// Checks the status again, since this method is also callable on its own. A false result
        /// from UserService gives a localized error result with GeneralError. Success gives an info
        /// result whose after-close task clears the stack and opens the order's details.
        /// </summary>
        protected async Task<OperationResult> FinishManualFireOrder(OrderStatus order, DeliveryMode deliveryMode, IList<BindableCustomField> customFields)
        {
            if (order.Status != "pending manual fire")
                return OperationResult.NoMessage();
            
            if (!await UserService.ManualFireOrder(order, deliveryMode, customFields))
            {
                return OperationResult.ShowError(Language.GetText("ManualFire_ErrorMessage"), GeneralError, null);
            }

            return OperationResult.ShowInfo(Language.GetText("ManualFire_SuccessMessage"), async () =>
            {
                await ClearStackAndShowViewModel<OrderDetailsViewModel, OrderDetailsViewModel.NavigationParameters>(
                    new OrderDetailsViewModel.NavigationParameters(order.Id));
            });
        }

        /// <summary>
        /// Uses the external login screen when the provider service supports external
        /// authentication, passing the first provider whose type is ExternalAuth. That path
        /// requires at least one such provider. Otherwise the regular login screen opens with the
        /// title and language binder.
        /// </summary>
        protected async Task<bool> ShowLoginSubViewModel(Func<bool, Task> onResultTask, string title = null)
        {
            if (LoginProviderService.SupportsExternalAuthentication)
                return await ShowSubViewModel<ExternalLoginViewModel, bool, ExternalLoginViewModel.NavigationParameters>(
                    new ExternalLoginViewModel.NavigationParameters(LoginProviderService.GetProviders()
                            .FirstOrDefault(x => LoginProviderService.GetLoginProviderType(x.Provider) == LoginProviderType.ExternalAuth)
                            .Provider, Language, title), onResultTask);
            
            return await ShowSubViewModel<LoginViewModel, bool, LoginViewModel.NavigationParameters>(
                new LoginViewModel.NavigationParameters(title, Language), onResultTask);
        }

        /// <summary>
        /// Synchronous-callback twin of the overload above, with the same provider rules.
        /// </summary>
        protected async Task<bool> ShowLoginSubViewModel(Action<bool> onResultAction, string title = null)
        {
            if (LoginProviderService.SupportsExternalAuthentication)
                return await ShowSubViewModel<ExternalLoginViewModel, bool, ExternalLoginViewModel.NavigationParameters>(
                    new ExternalLoginViewModel.NavigationParameters(LoginProviderService.GetProviders()
                        .FirstOrDefault(x => LoginProviderService.GetLoginProviderType(x.Provider) == LoginProviderType.ExternalAuth)
                        .Provider, Language, title), onResultAction);
            
            return await ShowSubViewModel<LoginViewModel, bool, LoginViewModel.NavigationParameters>(
                new LoginViewModel.NavigationParameters(title, Language), onResultAction);
        }

        /// <summary>
        /// A signed-in user goes straight to payment options. With no user, guest ordering leads to
        /// guest info. Otherwise the login screen opens, and payment options follow only when login
        /// reports success and a user is now set.
        /// </summary>
        protected Task BeginCheckout(Restaurant restaurant, IMvxBundle presentationBundle = null)
        {
            if (CurrentUser == null)
            {
                if (restaurant.SupportsGuestOrdering)
                {
                    return NavigationService.Navigate<GuestUserInfoViewModel>(presentationBundle);
                }
                LogEvent("LoginView", "LoadedFromCheckout");
                return ShowLoginSubViewModel(async successful =>
                {
                    if (!successful || CurrentUser == null)
                        return;
                    await NavigationService.Navigate<PaymentOptionsViewModel>(presentationBundle);
                });
            }
            return NavigationService.Navigate<PaymentOptionsViewModel>(presentationBundle);
        }

        /// <summary>
        /// The event label is Guest or User, depending on sign-in. With no FeedbackUrl configured,
        /// the in-app feedback screen opens, with order details when an order is given. Otherwise a
        /// web view opens the URL built from the order and restaurant.
        /// </summary>
        protected Task ShowFeedback(string logAction, OrderStatus order = null, Restaurant restaurant = null)
        {
            LogEvent("Feedback", logAction, CurrentUser == null ? "Guest" : "User");
            if (string.IsNullOrEmpty(Configuration.FeedbackUrl))
            {
                if (order != null)
                    return NavigationService.Navigate<FeedbackTargetViewModel, FeedbackViewModelBase.FeedbackData>(new FeedbackViewModelBase.FeedbackData(order.OloId, order.VendorName, order.Id));
                return NavigationService.Navigate<FeedbackTargetViewModel>();
            }
            return NavigationService.Navigate<WebViewModel, WebViewModel.NavigationParameters>(new WebViewModel.NavigationParameters(this.GetFeedbackUrl(order, restaurant), "Feedback"));
        }

        /// <summary>
        /// Show and hide share the message, so the same text must be used to pair them.
        /// </summary>
        protected void ToggleLoadingIndicator(string message, bool value)
        {
            if (value)
            {
                ShowLoadingIndicator(message);
            }
            else
            {
                HideLoadingIndicator(message);
            }
        }

        /// <summary>
        /// Runs first in Dispose, while subscriptions and services are still in place.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        /// <summary>
        /// Tokens are nulled after unsubscribing, so a second call skips that work, though
        /// OnDispose and AccessibilityManager.Dispose run again.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
            
            if (_basketToken != null)
            {
                Messenger?.Unsubscribe<BasketChangedMessage>(_basketToken);
                _basketToken = null;
            }
            if (_userToken != null)
            {
                Messenger?.Unsubscribe<UserChangedMessage>(_userToken);
                _userToken = null;
            }
            UnsubscribeSubViewModelToken();

            AccessibilityManager?.Dispose();
        }

        private void UnsubscribeSubViewModelToken()
        {
            if (_subViewModelToken != null)
            {
                Messenger?.Unsubscribe<SubNavigationResultMessage>(_subViewModelToken);
                _subViewModelToken = null;
            }
        }
        
        /// <summary>
        /// An order is pending check-in when its OloId is among StateManager's pending ids and its
        /// status is "in progress". It then returns true only if location permission is denied, the
        /// curbside provider is FlyBuy and the order's delivery mode is a supported curbside
        /// handoff mode. The async permission query is made only for pending orders.
        /// </summary>
        public async Task<bool> GetPendingCheckInStatusForOrderAsync(OrderStatus order)
        {
            var orderIsPendingCheckIn = StateManager.OrderIdsPendingCheckIn.Contains(order.OloId) && order.Status == "in progress";
            if (!orderIsPendingCheckIn)
                return false;
            
            var locationPermissionDenied = 
                await PermissionsService.LocationPermissionIsDeniedAsync();
            return locationPermissionDenied 
                && Configuration.CurbsideTrackingProvider == CurbsideTrackingProvider.FlyBuy 
                && Configuration.CurbsideSupportedHandoffModes.Contains(order.DeliveryMode);
        }
        
        /// <summary>
        /// Method should be called from the Injected URL Handler (AppDelegate -> HandleOpenUrl or Activity -> OnNewIntent),
        /// with the only required option being flyBuyUri to process the token for an order redemption
        /// This method includes the logic to process the token url and publish the necessary user messages based on the result
        /// </summary>
        public async Task ProcessFlyBuyRedemptionCodeAsync(Uri flyBuyUri)
        {
            // Without a configured curbside service there is nothing to redeem, and no event is
            // logged.
            if (FlyBuyService == null)
                return;
            
            LogEvent("FlyBuy", "OrderRedemption", "Started");
            
            // Get redemption code from URL query parameter with the key of 'r'
            var queryDictionary = flyBuyUri.GetQueryStringDictionary();
            // TryGetValue leaves the code null when the key is absent, so a missing or empty code
            // ends here without an Unsuccessful event or a dialog.
            queryDictionary.TryGetValue("r", out var redemptionCode);
            if (string.IsNullOrEmpty(redemptionCode))
               return;
            
            var redemptionPayload = await FlyBuyService.ClaimRedemptionCodeAsync(redemptionCode, StateManager.FlyBuyCustomerToken);

            // Both start empty. A failed claim shows a message with no title, and a successful
            // claim with location allowed shows the title with an empty message.
            var message = string.Empty;
            var title = string.Empty;
            
            if (redemptionPayload == null || string.IsNullOrEmpty(redemptionPayload.OrderId))
            {
                message = Language.GetText("FlyBuy_UnsuccessfulOrderRedemption_Message");
                LogEvent("FlyBuy", "OrderRedemption", "Unsuccessful");
            }
            else
            {
                // Make sure to store or overwrite the token received from fly
                // we use this token in subsequent order redemptions through fly
                // so that fly associates the same customer identity with this brand/device combo
                if (!string.IsNullOrEmpty(redemptionPayload.FlyBuyCustomerToken))
                    StateManager.FlyBuyCustomerToken = redemptionPayload.FlyBuyCustomerToken;
                
                title = Language.GetText("FlyBuy_SuccessfulOrderRedemption_ThankYou_Title");
               
                // With location denied, the order id is stored for later check-in, which
                // GetPendingCheckInStatusForOrderAsync reads. The message text depends on whether
                // the user is logged in.
                if (await PermissionsService.LocationPermissionIsDeniedAsync())
                {
                    StateManager.AddOrderIdPendingCheckIn(redemptionPayload.OrderId);
                    message = Language.GetText(StateManager.IsUserLoggedIn ? "FlyBuy_SuccessfulOrderRedemption_LocationDenied_ThankYouMessage" : "FlyBuy_SuccessfulOrderRedemption_LocationDenied_Guest_Message");
                }
                
                LogEvent("FlyBuy", "OrderRedemption", "Successful");
            }

            // The dialog is shown on the main thread in every case that reaches this point; the
            // chosen button is not used.
            await ThreadService.InvokeOnMainThreadAsync(async () =>
            {
                await InputService.GetChoiceAsync(new DialogParameters
                {
                    Message = message,
                    Title = title,
                    PositiveButton = Language.GetText("Button_Ok")
                });
            });
        }

        /// <summary>
        /// Carries the busy flag's property name, null when no flag was given or recognized, and
        /// whether the SafeOperation run succeeded.
        /// </summary>
        public class SafeOperationCompletedEventArgs : EventArgs
        {
            public SafeOperationCompletedEventArgs(string propertyName, bool successful)
            {
                PropertyName = propertyName;
                Successful = successful;
            }

            public string PropertyName { get; }
            public bool Successful { get; }
        }
    }
}

/*
 * Screen that shows a web page whose address, title and action visibility arrive as navigation
 * parameters, with hooks for URLs the page raises. ShouldHandleUrlInApp tells whether a URL uses
 * the app's own scheme. ProcessUrlCommand runs ProcessUrlAsync on a thread-pool thread inside
 * SafeOperation, with ProcessUrlError and ProcessUrlSuccess also passed in. The default hooks do
 * nothing, return false, and return a no-message result.
 */
using AppCore.ViewModels.Annotations;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;

namespace AppCore.ViewModels.Generic
{
    [DoesNotRequireLoading]
    public class WebViewModel : ViewModelBase, IMvxViewModel<WebViewModel.NavigationParameters>, IMvxViewModel<object>
    {
        public class NavigationParameters
        {
            public string Url { get; set; }
            public string Title { get; set; }
            public bool HideActions { get; set; }

            public NavigationParameters()
            {
            }

            public NavigationParameters(string url, string title, bool hideActions = false)
            {
                Url = url;
                Title = title;
                HideActions = hideActions;
            }
        }

        #region Fields

        private string _url;
        private string _title;
        private bool _hideActions;
        private ICommand _processUrlCommand;

        #endregion

        #region Constructors
        
        public WebViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration,
            IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine) 
        : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
        }

        #endregion

        #region Properties

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool HideActions
        {
            get { return _hideActions; }
            set
            {
                _hideActions = value;
                RaisePropertyChanged(() => HideActions);
            }
        }

        #endregion

        #region Functions

        public virtual bool ShouldHandleUrlInApp(string url)
        {
            // Prefix match that ignores case under the current culture, and false whenever the URL
            // or the configured scheme is blank; with scheme "app:", both "app:open" and
            // "APP:open" match.
            return !string.IsNullOrWhiteSpace(url) && 
                   !string.IsNullOrWhiteSpace(Configuration.UrlScheme) && 
                   url.StartsWith(Configuration.UrlScheme, System.StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Commands

        public ICommand ProcessUrlCommand =>
            _processUrlCommand ?? (_processUrlCommand = new MvxCommand<string>(async url =>
            {
                    // An MvxCommand with an async lambda does not await the work for the caller;
                    // Task.Run moves the CurrentCommand assignment and ProcessUrlAsync onto a
                    // thread-pool thread.
                    await SafeOperation(Task.Run(async () =>
                        {
                            CurrentCommand = ProcessUrlCommand;
                            await ProcessUrlAsync(url);
                        }), null, false, ProcessUrlError, null, ProcessUrlSuccess);
            }));

        protected virtual async Task ProcessUrlAsync(string url)
        {
            // Completes at once; subclasses override this to act on the URL.
            await Task.FromResult(0);
        }

        protected virtual Task<OperationResult> ProcessUrlSuccess()
        {
            return Task.FromResult(OperationResult.NoMessage());
        }

        protected virtual bool ProcessUrlError(System.Exception ex)
        {
            return false;
        }

        #endregion

        #region IMvxViewModel implementation

        /// <summary>
        /// Each assignment raises a property change, so bound views pick up the values.
        /// </summary>
        public void Prepare(NavigationParameters parameter)
        {
            Url = parameter.Url;
            Title = parameter.Title;
            HideActions = parameter.HideActions;
        }
        
        /// <summary>
        /// The as cast turns any argument that is not NavigationParameters into null before it is
        /// passed on.
        /// </summary>
        public void Prepare(object parameter)
        {
            Prepare(parameter as NavigationParameters);
        }

        #endregion
    }
}

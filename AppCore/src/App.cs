/*
 * Sets up the application's dependency container and wires app-wide message handling. Initialize
 * registers services in two ways: by explicit binding, or by a scan for types whose names end in
 * Service. It also builds the instrumented HTTP handler and sets HomeViewModel as the start view
 * model. Startup applies the configured styles before the base startup runs. OnPlatformInitialized
 * must run after Initialize, because it uses the messenger resolved there; it sends basket
 * warnings and user messages to the message courier and metric messages to the metric service.
 * PerformMigrations starts the login provider migration.
 */
using System.Linq;
using System.Threading.Tasks;
using AppCore.Configuration;
using AppCore.Data.Entities;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Logging;
using AppCore.Messaging;
using AppCore.Messaging.Messages;
using AppCore.Presentation;
using AppCore.Services;
using AppCore.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Plugin.Messenger;
using System;

namespace AppCore
{
    public class App : MvxApplication
    {
        private IUserMessageCourier _messageCourier;
        private IMetricService _metricService;
        private IMvxMessenger _messenger;

        /// <summary>
        /// The subscription tokens are kept in fields because a messenger subscription stays alive
        /// only while its token is still referenced.
        /// </summary>
        private MvxSubscriptionToken _messageToken;
        private MvxSubscriptionToken _metricToken;
        private MvxSubscriptionToken _basketValidationToken;

        public override void Initialize()
        {
            base.Initialize();

            // The messenger is resolved before any registration because the instrument service
            // factory below is built with it, and OnPlatformInitialized subscribes through it
            // later.
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // A lazy singleton is built on its first resolve, and a RegisterType entry gives a new
            // instance on each resolve. The message courier on the last of these lines is
            // constructed right away.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILoadingIndicator, LoadingIndicator>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxNavigationService, OloNavigationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILogger, Logger>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IStateManager, StateManager>();
            Mvx.IoCProvider.RegisterType<IOptionGroupManager, OptionGroupManager>();
            Mvx.IoCProvider.RegisterType<IContactlessDeliveryRules, ContactlessDeliveryRules>();
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IUserMessageCourier, MessageCourier>();

            // Constructs and registers all services, as singletons, bound to all interfaces they implement.
            // Services must be named {Something}Service.
            CreatableTypes()
                    .EndingWith("Service")
                    .Except(typeof(LocationService), typeof(MetricService), typeof(PermissionsService), typeof(OloNavigationService))
                    .AsInterfaces()
                    .RegisterAsLazySingleton();

            // Clock does not match the Service suffix of the scan above, so it needs this explicit
            // binding.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IClock, Clock>();

            // LoginProviderService also matches the scan; this binding for ILoginProviderService
            // is registered after the scan.
            Mvx.LazyConstructAndRegisterSingleton<ILoginProviderService, LoginProviderService>();

            var textProviderBuilder = new TextProviderBuilder();

            // The builder and its TextProvider are both registered from the same builder instance,
            // so text lookups go through the provider that this builder owns.
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProviderBuilder>(textProviderBuilder);
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(textProviderBuilder.TextProvider);
            Mvx.IoCProvider.RegisterType<IInstrumentService, InstrumentService>();
            // This factory is built right away rather than lazily, so IStackTraceProvider must
            // already be registered when Initialize runs.
            Mvx.IoCProvider.RegisterSingleton(new InstrumentServiceFactory(_messenger, Mvx.IoCProvider.Resolve<IStackTraceProvider>()));
            // The registered IHttpMessageHandler is wrapped with the factory from the line above.
            // That line must come first, because the factory is resolved here.
            Mvx.IoCProvider.RegisterSingleton(new InstrumentedHttpClientHandler(Mvx.IoCProvider.Resolve<IHttpMessageHandler>(),
                Mvx.IoCProvider.Resolve<InstrumentServiceFactory>()));

            RegisterAppStart<HomeViewModel>();
        }

        public override Task Startup()
        {
            // Styles from the app configuration are applied before the base startup runs.
            Mvx.IoCProvider.Resolve<IAppConfiguration>().ApplyStyles();
            return base.Startup();
        }

        public void OnPlatformInitialized()
        {
            _messageCourier = Mvx.IoCProvider.Resolve<IUserMessageCourier>();

            // Each basket warning becomes a user message. Its action runs the warning's
            // after-close callback, waits 500 ms, and then tells the navigation service that the
            // dialog has finished.
            _basketValidationToken = _messenger.Subscribe<BasketValidationWarningMessage>(message =>
            {
                _messageCourier.DeliverMessage(new UserMessagePayload(message.Message, action: async (_) =>
                {
                    var navService = Mvx.IoCProvider.Resolve<IMvxNavigationService>() as OloNavigationService;
                    message.AfterCloseAction?.Invoke();
                    await Task.Delay(500);
                    navService.SignalDialogExecutionComplete();
                }));
            });

            // The payload is passed on to the courier unchanged.
            _messageToken = _messenger.Subscribe<UserMessage>(message =>
            {
                _messageCourier.DeliverMessage(message.Payload);
            });
                                    
            _metricService = Mvx.IoCProvider.Resolve<IMetricService>();
            // Each metric message logs its timed metric through the metric service.
            _metricToken = _messenger.Subscribe<MetricMessage>(message => _metricService.Log(message.TimedMetric));
        }

        public void PerformMigrations()
        {
            var loginProvider = Mvx.IoCProvider.Resolve<ILoginProviderService>();

            loginProvider.MigrateUserLoginProvider();
        }
    }
}

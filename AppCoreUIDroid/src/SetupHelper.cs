/*
 * Wires the Android platform into the app's MvvmCross startup. CreateApp makes and keeps the App.
 * InitializeFirstChance then fills the IoC container: some services go in as ready instances, and
 * the rest as factories that run on the first Resolve, so a factory's dependencies need only be
 * registered by that time. InitializeLastChance finishes the same App once the platform is up, so
 * CreateApp must have run first. The other static methods adjust the binding setup (converters,
 * view assemblies, layout namespace abbreviations and custom binding targets), and the nested
 * classes are the platform sides of services registered here, among them dialogs whose tasks
 * complete when a button is tapped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Support.V7.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using AppCore;
using AppCore.Accessibility;
using AppCore.Data.Repositories;
using AppCore.Configuration;
using AppCore.Instrumentation;
using AppCore.Instrumentation.Diagnostics;
using AppCore.Logging;
using AppCore.Network;
using AppCore.Services;
using AppCoreUI.Droid.Accessibility;
using AppCoreUI.Droid.Binding;
using AppCoreUI.Droid.Configuration;
using AppCoreUI.Droid.Controls;
using AppCoreUI.Shared;
using MibeRex;
using MibeRex.Network;
using MonkeyCache;
using MonkeyCache.FileStore;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Localization;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.PhoneCall;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Plugin.CurrentActivity;

namespace AppCoreUI.Droid
{
    /// <summary>
    /// The Android app's part of the MvvmCross setup: it creates the App, registers the platform's
    /// services before App.Initialize (configuration, ordering API client, cache, device services,
    /// presenter, dialogs), finishes the App's start after the platform is up, and registers the
    /// app's binding targets.
    /// </summary>
    public static class SetupHelper
    {
        /// <summary>The environment variable that holds the ordering API's base address.</summary>
        public const string ApiUrlVariable = "MELLANIA_API_URL";

        /// <summary>
        /// The App made by CreateApp and used by InitializeLastChance; it is null until CreateApp
        /// runs.
        /// </summary>
        static App _app;

        /// <summary>
        /// Keeps the new App before returning it, so the later setup step works on the same
        /// instance the framework starts.
        /// </summary>
        public static IMvxApplication CreateApp()
        {
            _app = new App();
            return _app;
        }

        /// <summary>
        /// A ready instance is made here and now, while a factory runs on the first Resolve and its
        /// result is kept, so a factory may resolve services registered later (here or by
        /// App.Initialize) as long as nothing resolves it sooner. The ordering client reads its
        /// base address from the variable named by ApiUrlVariable only on its first resolve, and
        /// that resolve throws InvalidOperationException if the variable is unset. Each HttpClient
        /// it makes passes false, so disposing the client leaves the shared handler alive.
        /// </summary>
        public static void InitializeFirstChance(AppConfigBase configuration, Context context)
        {
            var ioc = Mvx.IoCProvider;
            ioc.RegisterSingleton<IAppConfiguration>(configuration);
            ioc.RegisterSingleton<IMvxLanguageBinder>(new MvxLanguageBinder("Olo", "Language"));
            // The cache lives in a "barrel" folder under the app's private files directory.
            ioc.RegisterSingleton<MonkeyCache.IBarrel>(Barrel.Create(Path.Combine(context.FilesDir.AbsolutePath, "barrel")));
            ioc.RegisterSingleton<IStackTraceProvider>(new StackTraceProvider());
            ioc.RegisterSingleton<IHttpMessageHandler>(new PlatformHttpMessageHandler());
            ioc.RegisterSingleton<IErrorStore>(new ErrorStore());
            ioc.RegisterSingleton<IGeocoder>(new Geocoder(context));
            ioc.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
            ioc.RegisterSingleton<IMvxPhoneCallTask>(new MvxPhoneCallTask());
            ioc.RegisterSingleton<IConnectivity>(() => new OloConnectivity());
            // IoCConstruct builds the concrete type and fills its constructor parameters from the
            // container.
            ioc.RegisterSingleton<IKeyValueStore>(() => ioc.IoCConstruct<KeyValueStore>());
            ioc.RegisterSingleton<ILoginProviderServiceStoragePolicy>(() => ioc.IoCConstruct<AndroidLoginProviderServiceStoragePolicy>());
            ioc.RegisterSingleton<IAdaFocusSetter>(() => new AdaFocusSetter());
            ioc.RegisterSingleton<IAccessibilityManager>(() => ioc.IoCConstruct<AndroidAccessibilityManager>());
            // The dispatcher gets its engine inside the factory, so no caller can resolve it
            // without one.
            ioc.RegisterSingleton<IAnalyticsDispatcher>(() =>
            {
                var dispatcher = new AnalyticsDispatcher();
                dispatcher.AddAnalayticsEngine(new AppCenterEngine());
                return dispatcher;
            });
            ioc.RegisterSingleton<IPlatformPermissionsService>(() => new AndroidPlatformPermissionsService());
            ioc.RegisterSingleton<IDialogInputService>(() => new DialogInputService());
            // Its five dependencies are resolved only when this service is first resolved, so a
            // failure to resolve any of them shows up there, not at registration.
            ioc.RegisterSingleton<IPermissionsService>(() => new PermissionsService(ioc.Resolve<IKeyValueStore>(),
                ioc.Resolve<IPlatformPermissionsService>(), ioc.Resolve<IDialogInputService>(), ioc.Resolve<IMvxLanguageBinder>(),
                ioc.Resolve<IAnalyticsDispatcher>(), true));
            ioc.RegisterSingleton<ILocationService>(() => new LocationService(ioc.Resolve<IMvxLocationWatcher>(), ioc.Resolve<IPermissionsService>(), false));
            ioc.RegisterSingleton<IMetricService>(() => ioc.IoCConstruct<MetricService>());
            ioc.RegisterSingleton<ILoadingIndicatorDisplay>(() => new LoadingIndicatorDisplay());
            ioc.RegisterSingleton<IFeedbackDataProvider>(() => new FeedbackDataProvider());
            ioc.RegisterSingleton<IFragmentTypeLookup>(() => new FragmentTypeLookup());
            // The interface is served by whatever the container gives for the concrete Presenter
            // type, resolved once on first use.
            ioc.RegisterSingleton<IPresenter>(() => ioc.Resolve<Presenter>());
            ioc.RegisterSingleton<ICircuitBreaker>(() => new NetworkCircuitBreaker(ioc.Resolve<IConnectivity>(), ioc.Resolve<IMvxLanguageBinder>()));
            // The client's requests go through the instrumented handler that App.Initialize
            // registers, so it is made on first use.
            ioc.RegisterSingleton<IOloClient>(() => new OloClient(
                System.Environment.GetEnvironmentVariable(ApiUrlVariable) ?? throw new InvalidOperationException(ApiUrlVariable + " is not set"),
                configuration.ApplicationName, configuration.ApplicationVersion, configuration.DeviceId,
                () => new HttpClient(ioc.Resolve<InstrumentedHttpClientHandler>(), false),
                ioc.Resolve<ICircuitBreaker>()));
        }

        /// <summary>
        /// Needs CreateApp to have run, or _app is null. The App's platform-ready step runs before
        /// its migrations.
        /// </summary>
        public static void InitializeLastChance()
        {
            _app.OnPlatformInitialized();
            _app.PerformMigrations();
        }

        /// <summary>
        /// AddOrOverwrite replaces any converter already registered as "Language".
        /// </summary>
        public static void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            registry.AddOrOverwrite("Language", new MvxLanguageConverter());
        }

        /// <summary>
        /// Hands back the framework's parser unchanged.
        /// </summary>
        public static IMvxStringToTypeParser CreateStringToTypeParser(IMvxStringToTypeParser parser) => parser;

        /// <summary>
        /// Adds this assembly and the one that holds MvxListView so that layouts can name their
        /// views. Distinct drops an assembly that is already listed, and ToList fixes the result so
        /// it is not rebuilt on each enumeration.
        /// </summary>
        public static IEnumerable<Assembly> AndroidViewAssemblies(IEnumerable<Assembly> assemblies)
            => assemblies.Concat(new[] { typeof(SetupHelper).Assembly, typeof(MvxListView).Assembly }).Distinct().ToList();

        /// <summary>
        /// Copies the given map instead of changing it, then sets "Olo" to the namespace of
        /// OloToolbar, so a layout can write Olo.X for a view class X in that namespace. An "Olo"
        /// entry already present is overwritten.
        /// </summary>
        public static IDictionary<string, string> ViewNamespaceAbbreviations(IDictionary<string, string> abbreviations)
        {
            return new Dictionary<string, string>(abbreviations) { ["Olo"] = typeof(OloToolbar).Namespace };
        }

        /// <summary>The app's binding targets, by the name a binding gives after its target view.</summary>
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry, Context context)
        {
            // Each entry pairs a view type with a target name. "Visibility" and "Visible" build
            // the same binding, and "Invisible" builds the same binding type with false passed in.
            registry.RegisterCustomBindingFactory<View>("Visibility", view => new ViewVisibilityBinding(view));
            registry.RegisterCustomBindingFactory<View>("Visible", view => new ViewVisibilityBinding(view));
            registry.RegisterCustomBindingFactory<View>("Invisible", view => new ViewVisibilityBinding(view, false));
            registry.RegisterCustomBindingFactory<View>("AnimatedVisibility", view => new AnimatedViewVisibilityBinding(view));
            registry.RegisterCustomBindingFactory<View>("BackgroundColor", view => new ViewBackgroundColorBinding(view));
            registry.RegisterCustomBindingFactory<View>("DoubleTap", view => new ViewDoubleTapBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaAppend", view => new AdaAppendBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaButton", view => new AdaButtonBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaCheckedButton", view => new AdaCheckedButtonBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaImageView", view => new AdaImageViewBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaListButton", view => new AdaListButtonBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaPrepend", view => new AdaPrependBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaPrependTextWithButton", view => new AdaPrependTextWithButtonBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaSelected", view => new AdaSelectedBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaSelectedButton", view => new AdaSelectedButtonBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaView", view => new AdaViewBinding(view));
            registry.RegisterCustomBindingFactory<View>("AdaViewState", view => new ADAViewStateBinding(view));
            registry.RegisterCustomBindingFactory<View>("InlineOptionSelectionHighlight", view => new InlineOptionSelectionHighlightBinding(view));
            registry.RegisterCustomBindingFactory<View>("LeftBorderOverrideTint", view => new LeftBorderOverrideTintBinding(view));
            // From here on, each target is offered only on the view type named in its entry
            // (ViewGroup, Button, EditText and so on), not on every View.
            registry.RegisterCustomBindingFactory<ViewGroup>("InlineOptionVisibility", view => new InlineOptionVisibilityBinding(view));
            registry.RegisterCustomBindingFactory<Button>("Tint", view => new ButtonTintBinding(view));
            registry.RegisterCustomBindingFactory<CheckedTextView>("SelectionStyle", view => new CheckedTextViewSelectionStyleBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>("ButtonImage", view => new CompoundButtonImageBinding(view));
            registry.RegisterCustomBindingFactory<EditText>("DismissOnEditorAction", view => new EditTextDismissOnEditorActionBinding(view));
            registry.RegisterCustomBindingFactory<EditText>("EditorAction", view => new EditTextEditorActionBinding(view));
            registry.RegisterCustomBindingFactory<EditText>("MaxLength", view => new EditTextMaxLengthBinding(view));
            registry.RegisterCustomBindingFactory<EditText>("ValueConvertedText", view => new EditTextValueConvertedTextBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("Drawable", view => new ImageViewDrawableBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("IconPath", view => new ImageViewIconPathBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("ImageUrl", view => new ImageViewImageUrlBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("LegacyTint", view => new LegacyTintBinding(view));
            registry.RegisterCustomBindingFactory<RelativeLayout>("LeftBorderTint", view => new LeftBorderTintBinding(view));
            registry.RegisterCustomBindingFactory<LinearLayout>("Orientation", view => new LinearLayoutOrientationBinding(view));
            registry.RegisterCustomBindingFactory<LinearLayout>("InlineSelection", view => new LinearLayoutSelectionBinding(view));
            registry.RegisterCustomBindingFactory<MvxLinearLayout>("MenuItemLabelSource", view => new MenuItemLabelSourceBinding(view));
            registry.RegisterCustomBindingFactory<OloMap>("MapCommand", view => new OloMapCommandBinding(view));
            registry.RegisterCustomBindingFactory<OloMap>("MapEntities", view => new OloMapEntitiesBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("AsyncClick", view => new TextViewAsyncClickBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("TextColor", view => new TextViewTextColorBinding(view));
        }

        /// <summary>Sends each request with the platform's HTTP stack.</summary>
        class PlatformHttpMessageHandler : IHttpMessageHandler
        {
            /// <summary>
            /// One invoker and one handler serve every request, so connections can be reused
            /// instead of opened per call.
            /// </summary>
            readonly HttpMessageInvoker _invoker = new HttpMessageInvoker(new HttpClientHandler());

            /// <summary>
            /// Returns the invoker's task directly, so cancellation and failures reach the caller
            /// through it unchanged.
            /// </summary>
            public Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken)
                => _invoker.SendAsync(request, cancellationToken);
        }

        /// <summary>Hands stored errors to the crash reporter.</summary>
        class ErrorStore : IErrorStore
        {
            /// <summary>
            /// The crash reporter's Send takes tags before custom data, so the two arguments swap
            /// places here.
            /// </summary>
            public void Store(Exception ex, IDictionary customData = null, IList<string> tags = null)
                => Mindscape.Raygun4Net.RaygunClient.Current.Send(ex, tags, customData);
        }

        /// <summary>The fragment that shows a view model, as the views container finds it.</summary>
        class FragmentTypeLookup : IFragmentTypeLookup
        {
            /// <summary>
            /// Asks the views container for the registered view on each call. A missing view, or
            /// one that isn't a support-library Fragment (an activity, for example), gives false
            /// and a null type.
            /// </summary>
            public bool TryGetFragmentType(Type viewModelType, out Type fragmentType)
            {
                var viewType = Mvx.IoCProvider.Resolve<IMvxViewsContainer>().GetViewType(viewModelType);
                fragmentType = viewType != null && typeof(Android.Support.V4.App.Fragment).IsAssignableFrom(viewType) ? viewType : null;
                return fragmentType != null;
            }
        }

        /// <summary>
        /// Dialogs on the activity on screen: a message with up to three buttons, whose tap gives
        /// the result; input dialogs hold a text field (their positive button is disabled while the
        /// caller's check refuses the text), list dialogs their choices, and date dialogs a field
        /// with the date and time ("yyyy-MM-dd HH:mm").
        /// </summary>
        class DialogInputService : IDialogInputService
        {
            /// <summary>
            /// The order of the tuples sets the button slots: positive, negative, neutral. A button
            /// whose text is null or empty is left out, and the tapped button decides the result.
            /// </summary>
            public Task<ButtonType> GetChoiceAsync(DialogParameters parameters)
                => Show<ButtonType>(parameters.Title, parameters.Message, null, null, (parameters.PositiveButton, () => ButtonType.Positive),
                    (parameters.NegativeButton, () => ButtonType.Negative), (parameters.NeutralButton, () => ButtonType.Neutral));

            public Task<string> GetStringAsync(InputDialogParameters parameters, Func<string, bool> validateHandler = null)
            {
                // Set in the content callback and read later by the check and the positive button,
                // both of which run after the dialog is built.
                EditText field = null;
                return Show(parameters.Title, parameters.Message,
                    builder =>
                    {
                        // Number gives a numeric keyboard, Password gives masked text, and any
                        // other type gives plain text.
                        field = new EditText(builder.Context) { Hint = parameters.Hint, InputType = parameters.Type == InputType.Number ? InputTypes.ClassNumber
                            : parameters.Type == InputType.Password ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText };
                        // A null MaxLength leaves the length unlimited.
                        if (parameters.MaxLength != null)
                            field.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(parameters.MaxLength.Value) });
                        field.Text = parameters.InitialInput ?? "";
                        builder.SetView(field);
                    },
                    dialog =>
                    {
                        // GetButton returns a button only once the dialog is shown, which is why
                        // this runs in the shown callback. With no check, or no positive button,
                        // there is nothing to toggle.
                        var ok = dialog.GetButton((int)DialogButtonType.Positive);
                        if (validateHandler == null || ok == null)
                            return;
                        // Sets OK's state for the initial text at once and again after every edit,
                        // so an initial text that fails the check starts with OK disabled.
                        ok.Enabled = validateHandler(field.Text);
                        field.TextChanged += (s, e) => ok.Enabled = validateHandler(field.Text);
                    },
                    (parameters.PositiveButton, () => field.Text), (parameters.NegativeButton, () => (string)null), (parameters.NeutralButton, () => (string)null));
            }

            public Task<int?> GetChoiceListAsync(ChoiceListDialogParameters parameters)
            {
                // Starts as the preselected index, so tapping OK without choosing returns it; each
                // tap on a choice replaces it. A null SelectedIndex passes -1, so no item is
                // checked, and null Choices shows an empty list.
                int? selected = parameters.SelectedIndex;
                return Show(parameters.Title, null,
                    builder => builder.SetSingleChoiceItems((parameters.Choices ?? new List<string>()).ToArray(), parameters.SelectedIndex ?? -1, (s, e) => selected = e.Which),
                    null, ("OK", () => selected), (parameters.NeutralButton, () => (int?)null));
            }

            public Task<DateTime?> GetDateTimeAsync(DateTimeDialogParameters parameters)
            {
                // A fixed pattern with the invariant culture keeps the shown and parsed text
                // independent of the device's locale. Text that doesn't fit the pattern makes the
                // positive button give null, just as the negative one does.
                const string format = "yyyy-MM-dd HH:mm";
                EditText field = null;
                // Starts from InitialDate, else MinimumDate, else the current local time.
                var initial = parameters.InitialDate ?? parameters.MinimumDate ?? DateTime.Now;
                return Show(parameters.Title, null,
                    builder => builder.SetView(field = new EditText(builder.Context) { Text = initial.ToString(format, CultureInfo.InvariantCulture) }),
                    null, (parameters.PositiveButton, () => DateTime.TryParseExact(field.Text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : (DateTime?)null),
                    (parameters.NegativeButton, () => (DateTime?)null));
            }

            /// <summary>
            /// Returns the task at once, while the dialog is built later on the UI thread; a button
            /// tap completes the task.
            /// </summary>
            static Task<T> Show<T>(string title, string message, Action<AlertDialog.Builder> content, Action<AlertDialog> shown, params (string Text, Func<T> Result)[] buttons)
            {
                var result = new TaskCompletionSource<T>();
                var activity = CrossCurrentActivity.Current.Activity;
                // With no activity on screen, the task completes at once with default(T): null for
                // the string, index and date dialogs, and the default ButtonType value for a
                // choice.
                if (activity == null)
                {
                    result.SetResult(default);
                    return result.Task;
                }

                // Dialogs must be built and shown on the UI thread, and the caller may be on any
                // thread.
                activity.RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(activity).SetTitle(title).SetMessage(message);
                    content?.Invoke(builder);
                    for (var i = 0; i < buttons.Length; i++)
                    {
                        var button = buttons[i];
                        // The index still advances past a skipped button, so the remaining buttons
                        // keep their own slots.
                        if (string.IsNullOrEmpty(button.Text))
                            continue;
                        // The button variable is declared inside the loop, so each handler keeps
                        // its own button. TrySetResult ignores any tap after the first instead of
                        // throwing.
                        EventHandler<DialogClickEventArgs> handler = (s, e) => result.TrySetResult(button.Result());
                        // Index 0 takes the positive slot, 1 the negative slot, and any later
                        // index the neutral slot.
                        if (i == 0)
                            builder.SetPositiveButton(button.Text, handler);
                        else if (i == 1)
                            builder.SetNegativeButton(button.Text, handler);
                        else
                            builder.SetNeutralButton(button.Text, handler);
                    }
                    var dialog = builder.Create();
                    dialog.Show();
                    // Runs after Show, because the dialog's buttons exist only from then on.
                    shown?.Invoke(dialog);
                });
                return result.Task;
            }
        }
    }
}

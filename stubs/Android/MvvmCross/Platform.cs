// Stand-in for MvvmCross's Android platform (MvvmCross.Platforms.Android.Core, .Views, .Presenters,
// .Presenters.Attributes, MvvmCross.Presenters, MvvmCross.Views, MvvmCross.Droid.Support.V4 and
// .V7.AppCompat): the setup that runs the start sequence against stubs/Core (first chance, the app and
// its Initialize, binding registries with the value converters and target factories, the presenter,
// last chance), the application and the splash screen that run it and then the app start, activities
// and fragments that carry a view model and a binding context, and the presenter base that finds the
// view for a view model, reads its presentation attribute and shows it (activities through
// StartActivity, fragments through the host activity's SupportFragmentManager).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using MvvmCross.Base;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Core.MvxStringToTypeParser;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace MvvmCross.Views
{
    /// <summary>The view type of each view model, found in the view assemblies.</summary>
    public interface IMvxViewsContainer
    {
        Type GetViewType(Type viewModelType);
    }

    /// <summary>
    /// A view is an activity or fragment of the view assemblies; it shows the view model its
    /// presentation attribute names, else the one named like it (XView for XViewModel), else the
    /// view model type argument of its base class.
    /// </summary>
    public class MvxViewsContainer : IMvxViewsContainer
    {
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public MvxViewsContainer(IEnumerable<Assembly> viewAssemblies)
        {
            var views = viewAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                            && (typeof(Activity).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t)))
                .ToList();
            var viewModels = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                .Where(t => typeof(IMvxViewModel).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract).ToList();
            foreach (var view in views)
            {
                var named = view.GetCustomAttributes<MvxBasePresentationAttribute>().Select(a => a.ViewModelType).FirstOrDefault(t => t != null);
                if (named != null)
                    _views[named] = view;
            }
            foreach (var view in views.Where(v => v.Name.EndsWith("View", StringComparison.Ordinal)))
            {
                var match = viewModels.FirstOrDefault(vm => vm.Name == view.Name + "Model");
                if (match != null && !_views.ContainsKey(match))
                    _views[match] = view;
            }
            foreach (var view in views)
            {
                var argument = ViewModelArgument(view);
                if (argument != null && !argument.IsAbstract && !_views.ContainsKey(argument))
                    _views[argument] = view;
            }
        }

        public Type GetViewType(Type viewModelType)
            => viewModelType != null && _views.TryGetValue(viewModelType, out var view) ? view : null;

        private static Type ViewModelArgument(Type view)
        {
            for (var t = view; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Droid.Support.V4.MvxFragment<>))
                    return t.GenericTypeArguments[0];
            return null;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }

    public interface IMvxNavigationSerializer
    {
        IMvxJsonConverter Serializer { get; }
    }

    public class MvxNavigationSerializer : IMvxNavigationSerializer
    {
        public IMvxJsonConverter Serializer { get; } = new MvxJsonConverter();
    }
}

namespace MvvmCross.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public abstract class MvxBasePresentationAttribute : Attribute
    {
        public Type ViewType { get; set; }
        public Type ViewModelType { get; set; }
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>A view that decides its own presentation; asked before its class attribute.</summary>
    public interface IMvxOverridePresentationAttribute
    {
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        Exclusive = 0,
        Inclusive = 1
    }

    public class MvxActivityPresentationAttribute : MvxBasePresentationAttribute
    {
    }

    public class MvxFragmentPresentationAttribute : MvxBasePresentationAttribute
    {
        public Type ActivityHostViewModelType { get; set; }
        public Type FragmentHostViewType { get; set; }
        public int FragmentContentId { get; set; } = global::Android.Resource.Id.Content;
        public bool AddToBackStack { get; set; }
        public string Tag { get; set; }
        public string PopBackStackImmediateName { get; set; }
        public MvxPopBackStack PopBackStackImmediateFlag { get; set; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>The requests handed to activities being started, by the number their intent carries.</summary>
    public static class MvxChildViewModelCache
    {
        public const string ExtraKey = "MvxLaunchData";

        private static readonly Dictionary<int, MvxViewModelRequest> Requests = new Dictionary<int, MvxViewModelRequest>();
        private static int _next;

        /// <summary>
        /// Every request, not only one carrying a view model instance, is kept in this in-memory
        /// table, and the intent carries just its number, which the started activity takes once.
        /// MvvmCross serializes a plain request into the MvxLaunchData extra and caches only view
        /// model instances, so in this stub a request cannot be read back once the process has
        /// restarted.
        /// </summary>
        public static int Cache(MvxViewModelRequest request)
        {
            lock (Requests)
            {
                Requests[++_next] = request;
                return _next;
            }
        }

        public static MvxViewModelRequest Take(int key)
        {
            lock (Requests)
            {
                Requests.Remove(key, out var request);
                return request;
            }
        }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// The setup: Initialize runs the whole start sequence once. The base registers MvvmCross's own
    /// services (view model loader, navigation, dispatcher, messenger, JSON, resource loader over the
    /// app's Assets folder, string parser, binding registries, the views container).
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        protected Context ApplicationContext { get; private set; }

        public bool IsInitialized { get; private set; }

        public void PlatformInitialize(Context applicationContext) => ApplicationContext = applicationContext;

        public virtual void Initialize()
        {
            if (IsInitialized)
                return;
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MvxMainThreadAsyncDispatcher());
            ioc.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            // Resources are read from an Assets folder on disk next to the app's files, whereas
            // MvvmCross's Android resource loader opens them through the Android asset manager.
            ioc.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets")));
            ioc.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            ioc.RegisterSingleton<IMvxNavigationCache>(new MvxNavigationCache());
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
            ioc.RegisterSingleton<IMvxStringToTypeParser>(CreateStringToTypeParser());
            ioc.RegisterSingleton<IMvxValueConverterRegistry>(new MvxValueConverterRegistry());
            ioc.RegisterSingleton<Context>(ApplicationContext);

            InitializeFirstChance();
            var app = CreateApp();
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            ioc.RegisterSingleton<IMvxViewsContainer>(new MvxViewsContainer(AndroidViewAssemblies));

            var bindingBuilder = CreateBindingBuilder();
            bindingBuilder.DoRegistration();
            FillValueConverters(ioc.Resolve<IMvxValueConverterRegistry>());
            FillTargetFactories(ioc.Resolve<IMvxTargetBindingFactoryRegistry>());

            var presenter = CreateViewPresenter();
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            ioc.RegisterSingleton<IMvxViewDispatcher>(new MvxViewDispatcher(presenter));
            InitializeLastChance();
            IsInitialized = true;
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        public virtual IEnumerable<Assembly> GetViewModelAssemblies() => new[] { CreatedAppAssembly };

        protected virtual Assembly CreatedAppAssembly => GetType().Assembly;

        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        protected virtual IEnumerable<Assembly> ValueConverterAssemblies => GetViewModelAssemblies().Concat(AndroidViewAssemblies).Distinct().ToList();

        protected virtual IDictionary<string, string> ViewNamespaceAbbreviations
            => new Dictionary<string, string> { { "Mvx", "MvvmCross.Platforms.Android.Binding.Views" } };

        protected virtual IMvxStringToTypeParser CreateStringToTypeParser() => new StringToTypeParser();

        /// <summary>
        /// Every converter of the ValueConverterAssemblies that the container can construct (its
        /// constructor's arguments injected), by its class name less "ValueConverter" or "Converter".
        /// </summary>
        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            var converters = ValueConverterAssemblies.Distinct().SelectMany(a => a.GetTypes())
                .Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters);
            foreach (var type in converters)
            {
                IMvxValueConverter converter;
                try
                {
                    converter = (IMvxValueConverter)Mvx.IoCProvider.IoCConstruct(type);
                }
                catch (Exception)
                {
                    continue;
                }
                var suffix = new[] { "ValueConverter", "Converter" }.FirstOrDefault(x => type.Name.EndsWith(x, StringComparison.Ordinal) && type.Name.Length > x.Length);
                registry.AddOrOverwrite(suffix == null ? type.Name : type.Name.Substring(0, type.Name.Length - suffix.Length), converter);
            }
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual MvxBindingBuilder CreateBindingBuilder() => new MvxAndroidBindingBuilder();

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new Droid.Support.V7.AppCompat.MvxAppCompatViewPresenter(AndroidViewAssemblies);
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();

        protected override Assembly CreatedAppAssembly => typeof(TApplication).Assembly;
    }

    /// <summary>The one setup of the process, of the type the application or splash screen names.</summary>
    public class MvxAndroidSetupSingleton
    {
        private static readonly object Lock = new object();
        private static MvxAndroidSetupSingleton _instance;
        private static Type _setupType;
        private MvxAndroidSetup _setup;
        private Context _context;

        public static void RegisterSetupType<TSetup>() where TSetup : MvxAndroidSetup => _setupType = typeof(TSetup);

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (Lock)
            {
                if (_instance == null)
                    _instance = new MvxAndroidSetupSingleton();
                _instance._context = _instance._context ?? applicationContext;
                return _instance;
            }
        }

        public MvxAndroidSetup Setup => _setup;

        public void EnsureInitialized()
        {
            lock (Lock)
            {
                if (_setup?.IsInitialized == true)
                    return;
                if (_setup == null)
                {
                    _setup = (MvxAndroidSetup)Activator.CreateInstance(_setupType ?? throw new InvalidOperationException("No setup type registered"));
                    _setup.PlatformInitialize(_context);
                }
                _setup.Initialize();
            }
        }

        /// <summary>Stand-in only: forgets the setup, so a new start runs it again.</summary>
        public static void Reset()
        {
            lock (Lock)
                _instance = null;
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>A fragment with a view model (its DataContext) and the binding context its layout is bound in.</summary>
    public class MvxFragment : Fragment
    {
        private object _dataContext;

        public MvxFragment()
        {
        }

        /// <summary>
        /// The Java handle and ownership are ignored and not passed to Fragment, whereas
        /// MvvmCross's MvxFragment hands them to its base constructor.
        /// </summary>
        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public IMvxAndroidBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                if (BindingContext != null)
                    BindingContext.DataContext = value;
            }
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet()
        {
        }

        /// <summary>Creates the binding context on the given inflater, once.</summary>
        public void EnsureBindingContextIsSet(LayoutInflater inflater)
        {
            if (BindingContext == null)
                BindingContext = new MvxAndroidBindingContext(Activity, new MvxLayoutInflaterHolder(inflater), DataContext);
            else if (BindingContext.LayoutInflaterHolder == null)
                BindingContext.LayoutInflaterHolder = new MvxLayoutInflaterHolder(inflater);
        }

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            EnsureBindingContextIsSet(LayoutInflater.From(Activity));
            return BindingContext.BindingInflate(resourceId, viewGroup, attachToRoot);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel?.ViewCreated();
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext?.ClearAllBindings();
        }

        public override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsRemoving || Activity?.IsFinishing == true);
            base.OnDestroy();
        }
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public MvxFluentBindingDescriptionSet<MvxFragment<TViewModel>, TViewModel> CreateBindingSet()
            => new MvxFluentBindingDescriptionSet<MvxFragment<TViewModel>, TViewModel>(BindingContext);
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    using MvvmCross.Droid.Support.V4;
    using MvvmCross.Platforms.Android.Core;

    public abstract class MvxAppCompatSetup<TApplication> : MvxAndroidSetup<TApplication> where TApplication : class, IMvxApplication
    {
    }

    /// <summary>The application: it names the setup type that the first activity runs.</summary>
    public abstract class MvxAppCompatApplication<TMvxAndroidSetup, TApplication> : Android.App.Application
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAppCompatApplication()
        {
            MvxAndroidSetupSingleton.RegisterSetupType<TMvxAndroidSetup>();
        }

        protected MvxAppCompatApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            MvxAndroidSetupSingleton.RegisterSetupType<TMvxAndroidSetup>();
        }
    }

    /// <summary>
    /// An activity with a view model: in OnCreate, after the base, it takes the view model of the
    /// request its intent carries (or loads the view model its presentation attribute names) and
    /// sets it, which runs OnViewModelSet. Its content layout is inflated with bindings.
    /// </summary>
    public class MvxAppCompatActivity : AppCompatActivity, IMvxBindingContextOwner
    {
        private IMvxViewModel _viewModel;

        public MvxAppCompatActivity()
        {
        }

        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => _viewModel;
            set
            {
                _viewModel = value as IMvxViewModel;
                if (BindingContext != null)
                    BindingContext.DataContext = value;
            }
        }

        public IMvxViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        public override void SetContentView(int layoutResID)
        {
            if (BindingContext == null)
                BindingContext = new MvxAndroidBindingContext(this, new MvxLayoutInflaterHolder(LayoutInflater), DataContext);
            SetContentView(((IMvxAndroidBindingContext)BindingContext).BindingInflate(layoutResID, null, false));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The setup is not run here, whereas in MvvmCross each MvxAppCompatActivity makes sure
            // the setup is initialized as it is created. In this stub only the splash screen runs
            // it.
            base.OnCreate(savedInstanceState);
            var viewModel = LoadViewModel();
            if (viewModel != null)
            {
                ViewModel = viewModel;
                viewModel.ViewCreated();
            }
        }

        private IMvxViewModel LoadViewModel()
        {
            var request = Intent != null && Intent.HasExtra(MvxChildViewModelCache.ExtraKey)
                ? MvxChildViewModelCache.Take(Intent.GetIntExtra(MvxChildViewModelCache.ExtraKey, 0))
                : null;
            if (request is MvxViewModelInstanceRequest instance && instance.ViewModelInstance != null)
                return instance.ViewModelInstance;
            var viewModelType = request?.ViewModelType ?? GetType().GetCustomAttribute<MvxActivityPresentationAttribute>()?.ViewModelType;
            return viewModelType == null ? null
                : Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request ?? new MvxViewModelRequest(viewModelType), null);
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
        }
    }

    /// <summary>The launcher: it runs the setup in OnCreate and the app start in its first OnResume.</summary>
    public abstract class MvxSplashScreenAppCompatActivity<TMvxAndroidSetup, TApplication> : MvxAppCompatActivity
        where TMvxAndroidSetup : MvxAppCompatSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        private readonly int _resourceId;
        private bool _started;

        protected MvxSplashScreenAppCompatActivity(int resourceId = 0)
        {
            _resourceId = resourceId;
            MvxAndroidSetupSingleton.RegisterSetupType<TMvxAndroidSetup>();
        }

        /// <summary>Stand-in only: the app start's task, once OnResume has begun it.</summary>
        public Task StartTask { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The whole setup runs on the UI thread before the base OnCreate, whereas MvvmCross's
            // splash screen runs it in the background and starts the app only once it reports
            // completion.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(savedInstanceState);
            if (_resourceId != 0)
                SetContentView(_resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
                return;
            _started = true;
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            StartTask = appStart.IsStarted ? Task.CompletedTask : appStart.StartAsync();
        }
    }

    public class ActionBarDrawerEventArgs : EventArgs
    {
        public ActionBarDrawerEventArgs(View drawerView) => DrawerView = drawerView;

        public View DrawerView { get; }
    }

    public class MvxActionBarDrawerToggle : ActionBarDrawerToggle
    {
        public MvxActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;
        public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs(drawerView));
        }
    }

    /// <summary>
    /// The presenter base. Show finds the view of the request's view model, asks the view (when it
    /// overrides its presentation) or its class attribute how to present it, and shows activities
    /// with StartActivity and fragments with a transaction on the host activity's fragment manager
    /// (started first when another activity is on screen) or, when the attribute names a host
    /// fragment, on that fragment's child fragment manager. Each fragment gets its loaded view
    /// model and, in its arguments, the request it was shown for.
    /// </summary>
    public class MvxAppCompatViewPresenter : IMvxAndroidViewPresenter
    {
        public const string ViewModelRequestBundleKey = "__mvxViewModelRequest";

        public MvxAppCompatViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            AndroidViewAssemblies = androidViewAssemblies.ToList();
        }

        protected IEnumerable<Assembly> AndroidViewAssemblies { get; }

        protected IMvxNavigationSerializer NavigationSerializer { get; } = new MvxNavigationSerializer();

        protected IMvxViewsContainer ViewsContainer => Mvx.IoCProvider.Resolve<IMvxViewsContainer>();

        public virtual Activity CurrentActivity => ActivityStack.Top;

        public FragmentManager CurrentFragmentManager => (CurrentActivity as FragmentActivity)?.SupportFragmentManager;

        protected Type GetCurrentActivityViewModelType() => (CurrentActivity as MvxAppCompatActivity)?.ViewModel?.GetType();

        public virtual async Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = ViewsContainer.GetViewType(request.ViewModelType)
                ?? throw new InvalidOperationException($"No view found for {request.ViewModelType.Name}");
            switch (GetPresentationAttribute(viewType, request))
            {
                case MvxActivityPresentationAttribute activity:
                    return ShowActivity(viewType, activity, request);
                case MvxFragmentPresentationAttribute fragment:
                    return await ShowFragment(viewType, fragment, request);
                default:
                    return false;
            }
        }

        protected virtual MvxBasePresentationAttribute GetPresentationAttribute(Type viewType, MvxViewModelRequest request)
        {
            MvxBasePresentationAttribute attribute = null;
            if (typeof(IMvxOverridePresentationAttribute).IsAssignableFrom(viewType))
                attribute = ((IMvxOverridePresentationAttribute)Activator.CreateInstance(viewType)).PresentationAttribute(request);
            attribute = attribute ?? viewType.GetCustomAttributes<MvxBasePresentationAttribute>(true).FirstOrDefault()
                ?? (typeof(Activity).IsAssignableFrom(viewType)
                    ? new MvxActivityPresentationAttribute()
                    : (MvxBasePresentationAttribute)new MvxFragmentPresentationAttribute { ActivityHostViewModelType = GetCurrentActivityViewModelType() });
            attribute.ViewType = viewType;
            attribute.ViewModelType = attribute.ViewModelType ?? request.ViewModelType;
            return attribute;
        }

        protected virtual bool ShowActivity(Type view, MvxActivityPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var intent = new Intent(CurrentActivity ?? Application.Context, view);
            intent.PutExtra(MvxChildViewModelCache.ExtraKey, MvxChildViewModelCache.Cache(request));
            (CurrentActivity ?? Application.Context).StartActivity(intent);
            return true;
        }

        protected virtual Task<bool> ShowFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (attribute.FragmentHostViewType != null)
            {
                ShowNestedFragment(view, attribute, request);
                return Task.FromResult(true);
            }
            attribute.ActivityHostViewModelType = attribute.ActivityHostViewModelType ?? GetCurrentActivityViewModelType();
            if (attribute.ActivityHostViewModelType != GetCurrentActivityViewModelType())
            {
                var hostView = ViewsContainer.GetViewType(attribute.ActivityHostViewModelType);
                ShowActivity(hostView, new MvxActivityPresentationAttribute { ViewType = hostView, ViewModelType = attribute.ActivityHostViewModelType },
                    new MvxViewModelRequest(attribute.ActivityHostViewModelType));
            }
            PerformShowFragmentTransaction(CurrentFragmentManager, attribute, request);
            return Task.FromResult(true);
        }

        protected virtual void ShowNestedFragment(Type view, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var host = CurrentFragmentManager.FindFragmentByTag(FragmentJavaName(attribute.FragmentHostViewType))
                ?? throw new InvalidOperationException($"Host fragment {attribute.FragmentHostViewType.Name} is not shown");
            PerformShowFragmentTransaction(host.ChildFragmentManager, attribute, request);
        }

        protected virtual void PerformShowFragmentTransaction(FragmentManager fragmentManager, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var fragmentName = attribute.Tag ?? FragmentJavaName(attribute.ViewType);
            var fragment = (MvxFragment)Activator.CreateInstance(attribute.ViewType);
            var arguments = new Bundle();
            arguments.PutString(ViewModelRequestBundleKey, NavigationSerializer.Serializer.SerializeObject(
                new MvxViewModelRequest(request.ViewModelType) { ParameterValues = request.ParameterValues, PresentationValues = request.PresentationValues }));
            fragment.Arguments = arguments;
            fragment.ViewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance
                                 ?? Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);

            var transaction = fragmentManager.BeginTransaction();
            OnFragmentChanging(transaction, fragment, attribute, request);
            if (attribute.AddToBackStack)
                transaction.AddToBackStack(fragmentName);
            transaction.Replace(attribute.FragmentContentId, fragment, fragmentName);
            transaction.CommitAllowingStateLoss();
            fragmentManager.ExecutePendingTransactions();
        }

        protected virtual void OnFragmentChanging(FragmentTransaction ft, Fragment fragment, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel)
        {
            if (viewModel == null)
                return false;
            var viewType = ViewsContainer.GetViewType(viewModel.GetType());
            if (viewType == null)
                return false;
            switch (GetPresentationAttribute(viewType, new MvxViewModelInstanceRequest(viewModel)))
            {
                case MvxActivityPresentationAttribute _:
                    var activity = ActivityStack.Activities.OfType<MvxAppCompatActivity>().LastOrDefault(a => a.ViewModel == viewModel && !a.IsFinishing);
                    activity?.Finish();
                    return activity != null;
                case MvxFragmentPresentationAttribute fragment:
                    return await CloseFragment(viewModel, fragment);
                default:
                    return false;
            }
        }

        /// <summary>Pops the back stack (to PopBackStackImmediateName when set, else the top entry), or removes the fragment when nothing is stacked.</summary>
        protected virtual Task<bool> CloseFragment(IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute)
        {
            var fragmentManager = attribute.FragmentHostViewType != null
                ? CurrentFragmentManager?.FindFragmentByTag(FragmentJavaName(attribute.FragmentHostViewType))?.ChildFragmentManager
                : CurrentFragmentManager;
            if (fragmentManager == null)
                return Task.FromResult(false);
            if (fragmentManager.BackStackEntryCount > 0)
            {
                fragmentManager.PopBackStackImmediate(attribute.PopBackStackImmediateName, (int)attribute.PopBackStackImmediateFlag);
                return Task.FromResult(true);
            }
            var shown = fragmentManager.FindFragmentByTag(attribute.Tag ?? FragmentJavaName(attribute.ViewType));
            if (shown == null)
                return Task.FromResult(false);
            fragmentManager.BeginTransaction().Remove(shown).CommitAllowingStateLoss();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Every hint is ignored and reported as handled, whereas MvvmCross's presenter acts on
        /// hints, for example closing a view model for an MvxClosePresentationHint.
        /// </summary>
        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(true);

        private static string FragmentJavaName(Type fragmentType) => Java.Lang.Class.FromType(fragmentType).Name;
    }
}

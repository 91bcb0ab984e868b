// Replaces MvvmCross's view model layer (MvvmCross.ViewModels): property change notification, view
// models with their life cycle, parameters and results, bundles and requests, the loader, the
// application and its start.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
    }

    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        /// <summary>
        /// Handlers run synchronously on the calling thread, and the returned task is already
        /// complete; MvvmCross's version can hand the event to the UI thread instead.
        /// </summary>
        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        public virtual Task RaiseAllPropertiesChanged() => RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>Holds the task of a view model's Initialize, so navigation can wait for it.</summary>
    public class MvxNotifyTask
    {
        private MvxNotifyTask(Task task) => Task = task;

        public Task Task { get; }

        public bool IsCompleted => Task.IsCompleted;

        /// <summary>
        /// A synchronous throw from asyncAction becomes a faulted task, and a null result becomes a
        /// completed one; the object keeps only the task and IsCompleted, without the change
        /// notification and error properties of MvvmCross's MvxNotifyTask.
        /// </summary>
        public static MvxNotifyTask Create(Func<Task> asyncAction)
        {
            Task task;
            try
            {
                task = asyncAction() ?? Task.CompletedTask;
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }
            return new MvxNotifyTask(task);
        }
    }

    public interface IMvxViewModel
    {
        void ViewCreated();
        void ViewAppearing();
        void ViewAppeared();
        void ViewDisappearing();
        void ViewDisappeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
        MvxNotifyTask InitializeTask { get; set; }
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<in TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewCreated() { }
        public virtual void ViewAppearing() { }
        public virtual void ViewAppeared() { }
        public virtual void ViewDisappearing() { }
        public virtual void ViewDisappeared() { }
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        public virtual void Prepare() { }
        public virtual Task Initialize() => Task.CompletedTask;
        public MvxNotifyTask InitializeTask { get; set; }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModelResult<TResult> : MvxViewModel, IMvxViewModelResult<TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        /// <summary>A screen that goes away without a result gives its caller a cancelled task.</summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted)
                CloseCompletionSource.TrySetCanceled();
            base.ViewDestroy(viewFinishing);
        }
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data;
            PresentationValues = presentationBundle?.Data;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
    }

    /// <summary>A request that carries the already loaded view model to the presenter.</summary>
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType) : base(viewModelType)
        {
        }

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance) : base(viewModelInstance.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public class MvxPresentationHint
    {
        public MvxPresentationHint(IMvxBundle body = null)
        {
            Body = body ?? new MvxBundle();
        }

        public IMvxBundle Body { get; }
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
        IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState);
        IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState);
    }

    /// <summary>
    /// Constructs the view model through the container, then runs Prepare(), Prepare(parameter) and
    /// starts Initialize, in that order.
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>
        /// A request that carries parameter values (as ToSimplePropertyDictionary writes them) gives
        /// them to the view model's Prepare(parameter) as its parameter object.
        /// </summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            var parameterType = ParameterInterfaces(request.ViewModelType).FirstOrDefault()?.GenericTypeArguments[0];
            if (request.ParameterValues?.Count > 0 && parameterType != null && parameterType.GetConstructor(Type.EmptyTypes) != null)
                return LoadViewModel<object>(request, request.ParameterValues.Read(parameterType), savedState);
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            return ReloadViewModel(viewModel, request, savedState);
        }

        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            viewModel.Prepare();
            if (viewModel is IMvxViewModel<TParameter> typed)
                typed.Prepare(param);
            else if (param != null)
                PrepareByReflection(viewModel, param);
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);
            return viewModel;
        }

        /// <summary>
        /// The request and savedState are ignored, as they are on both LoadViewModel paths, so no
        /// saved state is restored, unlike MvvmCross's loader; this only reruns Prepare() and
        /// restarts Initialize on the given instance.
        /// </summary>
        public IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState)
        {
            viewModel.Prepare();
            viewModel.InitializeTask = MvxNotifyTask.Create(viewModel.Initialize);
            return viewModel;
        }

        private static IEnumerable<Type> ParameterInterfaces(Type viewModelType)
            => viewModelType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>));

        /// <summary>For a parameter passed as object: the Prepare of the IMvxViewModel&lt;T&gt; that accepts it.</summary>
        private static void PrepareByReflection(IMvxViewModel viewModel, object param)
        {
            var parameterInterface = ParameterInterfaces(viewModel.GetType())
                .FirstOrDefault(i => i.GenericTypeArguments[0].IsInstanceOfType(param));
            if (parameterInterface == null)
                throw new InvalidOperationException($"{viewModel.GetType().Name} takes no parameter of type {param.GetType().Name}");
            try
            {
                parameterInterface.GetMethod(nameof(IMvxViewModel<object>.Prepare)).Invoke(viewModel, new[] { param });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
        Task Startup();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual Task Startup() => Task.CompletedTask;

        protected virtual IEnumerable<Type> CreatableTypes() => CreatableTypes(GetType().Assembly);

        protected virtual IEnumerable<Type> CreatableTypes(Assembly assembly) => assembly.CreatableTypes();

        /// <summary>Registers the start that navigates to this view model.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(
                () => new MvxAppStart<TViewModel>(this, Mvx.IoCProvider.Resolve<IMvxNavigationService>()));
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
        bool IsStarted { get; }
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxApplication _application;
        private readonly IMvxNavigationService _navigationService;

        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            _application = application;
            _navigationService = navigationService;
        }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// The hint is not used, and nothing stops a second call from running Startup and the first
        /// navigation again, whereas MvvmCross's MvxAppStart starts only once.
        /// </summary>
        public async Task StartAsync(object hint = null)
        {
            await _application.Startup();
            IsStarted = true;
            await _navigationService.Navigate<TViewModel>();
        }
    }
}

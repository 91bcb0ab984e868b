using System.IO;
using System.Reflection;
using AppCore.Configuration;
using AppCore.Services;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.ResourceLoader;
using Xunit;

namespace Tests.AppCore
{
    /// <summary>Tests that share the one Mvx container run one at a time.</summary>
    [CollectionDefinition("Mvx")]
    public class MvxCollection
    {
    }

    /// <summary>
    /// A fresh container with what the view model layer resolves: the messenger, the language (the
    /// app's texts: OptionGroupManager keeps the first binder for the process, which the running app
    /// then shares), the thread service and a configuration of defaults.
    /// </summary>
    public static class TestContainer
    {
        public static void Start()
        {
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxResourceLoader>(new MvxFileResourceLoader(Path.Combine(System.AppContext.BaseDirectory, "Assets")));
            ioc.RegisterSingleton<IMvxTextProvider>(new TextProviderBuilder().TextProvider);
            ioc.RegisterSingleton<IMvxLanguageBinder>(new MvxLanguageBinder("Olo", "Language"));
            ioc.RegisterSingleton<IThreadService>(new ThreadService());
            ioc.RegisterSingleton<IAppConfiguration>(Defaults<IAppConfiguration>.Create());
            ioc.RegisterType<IOptionGroupManager, OptionGroupManager>();
        }

        /// <summary>An implementation whose every member returns its type's default.</summary>
        public class Defaults<T> : DispatchProxy
        {
            public static T Create() => DispatchProxy.Create<T, Defaults<T>>();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
                => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                    ? System.Activator.CreateInstance(targetMethod.ReturnType)
                    : null;
        }
    }
}

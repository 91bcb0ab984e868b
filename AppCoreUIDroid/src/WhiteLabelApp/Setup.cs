/*
 * Wires the Android application object to the MvvmCross setup. OloApp runs a one-time cache
 * cleanup, then base startup, and then records itself so AppContext can serve a static context.
 * Setup overrides the framework's setup hooks. Most of them call base first and then pass the same
 * registry or list to SetupHelper. It also adds this assembly to the view-model and converter
 * searches and registers one presenter under two types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using AppCore;
using AppCoreUI.Droid;
using AppCoreUI.Droid.Configuration;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.Core;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Exception = System.Exception;

namespace WhiteLabelApp
{
	/// <summary>
	/// The generic arguments tie the application to Setup and App, which the base class uses to run
	/// framework startup.
	/// </summary>
	[Android.App.Application]
	public class OloApp : MvxAppCompatApplication<Setup, App>
	{
		/// <summary>
		/// Android needs this constructor form to build a managed wrapper around the native
		/// application object.
		/// </summary>
		public OloApp(IntPtr handle, Android.Runtime.JniHandleOwnership ownerShip) : base(handle, ownerShip)
		{ }

		private static OloApp _appInstance;
		/// <summary>
		/// True on API level 27 and above. Both sides are cast to int so the levels compare
		/// numerically.
		/// </summary>
		public static bool AtLeastOreoMr1 => ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.OMr1);
		public static bool IsDeprecated => !AtLeastOreoMr1;

		public override void OnCreate()
		{			// This is a work around to fix a bug in Android drawing due to junk data in the app cache from Google.
			// The junk data is corrupting Android and causing permission errors.
			// We remove the junk data on first app load after it is spotted and only do it once.
			// Issue link: https://github.com/material-components/material-components-android/issues/999
			try
			{
				var googleSharedPrefs = ApplicationContext.GetSharedPreferences(
				"google_bug_154855417", FileCreationMode.Private);
				// The "fixed" key marks the cleanup as done, so later launches skip this block. If
				// a step throws before the flag is written, the next launch tries again.
				if (!googleSharedPrefs.Contains("fixed"))
				{
					var base_app_id = BaseContext.PackageName;
					var zoomTableFile = new Java.IO.File(ApplicationContext.FilesDir, "ZoomTables.data");
					var savedParamsFile = new Java.IO.File(ApplicationContext.FilesDir, "SavedClientParameters.data.cs");
					var serverParamsFile = new Java.IO.File(ApplicationContext.FilesDir,
						"DATA_ServerControlledParametersManager.data." + base_app_id);
					var serverParamsFileV1 = new Java.IO.File(ApplicationContext.FilesDir,
						"DATA_ServerControlledParametersManager.data.v1." + base_app_id);
					zoomTableFile.Delete();
					savedParamsFile.Delete();
					serverParamsFile.Delete();
					serverParamsFileV1.Delete();
					googleSharedPrefs.Edit().PutBoolean("fixed", true).Apply();
				}
			}
			catch (Exception e)
			{
				// Any failure is only printed, so startup still reaches base.OnCreate.
				Console.WriteLine(e.StackTrace);
			}

			// Cleanup runs before base startup. The static instance and current-activity tracking
			// are set only after it returns, so AppContext is null until then.
			base.OnCreate();
			_appInstance = this;
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this);
		}

		public static Android.Content.Context AppContext => _appInstance;
	}


	public class Setup : MvxAppCompatSetup<App>
	{
		protected override IMvxApplication CreateApp()
		{
			return SetupHelper.CreateApp();
		}

		private AppConfigBase GetConfiguration()
		{
			return new AppConfiguration(ApplicationContext);
		}

		protected override void InitializeFirstChance()
		{
			base.InitializeFirstChance();
			// The theme is applied to the application context before SetupHelper receives that
			// context.
			ApplicationContext.SetTheme(2131689704);
			SetupHelper.InitializeFirstChance(GetConfiguration(), ApplicationContext);
		}

		protected override void InitializeLastChance()
		{
			base.InitializeLastChance();
			SetupHelper.InitializeLastChance();
			var nav = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
			nav.AfterNavigate += NavService_AfterNavigate;
		}

		async void NavService_AfterNavigate(object sender, MvvmCross.Navigation.EventArguments.IMvxNavigateEventArgs e)
		{
			await Task.Delay(300);
		}

		protected override void FillValueConverters(IMvxValueConverterRegistry registry)
		{
			base.FillValueConverters(registry);
			SetupHelper.FillValueConverters(registry);
		}

		protected override MvvmCross.Platforms.Android.Presenters.IMvxAndroidViewPresenter CreateViewPresenter()
		{
			var presenter = new Presenter(AndroidViewAssemblies);
			// The same instance is registered under both the interface and the concrete Presenter
			// type, so resolving either one yields this object.
			Mvx.RegisterSingleton<MvvmCross.Platforms.Android.Presenters.IMvxAndroidViewPresenter>(presenter);
			Mvx.RegisterSingleton<Presenter>(presenter);
			return presenter;
		}

		public override IEnumerable<Assembly> GetViewModelAssemblies()
		{
			// Base assemblies plus this one, so view models defined here are found.
			var assemblies = base.GetViewModelAssemblies().ToList();
			assemblies.Add(typeof(Setup).Assembly);
			return assemblies.ToArray();
		}

		protected override IMvxStringToTypeParser CreateStringToTypeParser()
		{
			return SetupHelper.CreateStringToTypeParser(base.CreateStringToTypeParser());
		}

		protected override IEnumerable<Assembly> ValueConverterAssemblies
		{
			get
			{
				// Adds the assembly holding MvxLanguageConverter, and this assembly, to the base
				// list for converter lookup.
				var assemblies = base.ValueConverterAssemblies.ToList();
				assemblies.Add(typeof(MvxLanguageConverter).Assembly);
				assemblies.Add(typeof(Setup).Assembly);
				return assemblies;
			}
		}

		protected override IEnumerable<Assembly> AndroidViewAssemblies => SetupHelper.AndroidViewAssemblies(base.AndroidViewAssemblies);

        protected override IDictionary<string, string> ViewNamespaceAbbreviations => SetupHelper.ViewNamespaceAbbreviations(base.ViewNamespaceAbbreviations);

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
		{
			base.FillTargetFactories(registry);
			SetupHelper.FillTargetFactories(registry, ApplicationContext);
		}

		protected override MvxBindingBuilder CreateBindingBuilder()
		{
			// Replaces the default binding builder with the library's own MvxBindingBuilder
			// subclass.
			return new AppCoreUI.Droid.Binding.OloAndroidBindingBuilder();
		}
	}
}

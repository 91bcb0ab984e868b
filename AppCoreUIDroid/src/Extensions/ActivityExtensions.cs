using System;
using System.Threading.Tasks;
using Android.App;
using AppCore.Logging;
using AppCoreUI.Droid.Views;
using MvvmCross;

namespace AppCoreUI.Droid.Extensions
{
    public static class ActivityExtensions
    {
        /// <summary>
        /// Shows the title in the activity's title bar; an activity that is no ITitleBar has none.
        /// </summary>
        public static void UpdateTitleBar(this Activity activity, string title)
        {
            if (activity is ITitleBar titleBar)
            {
                titleBar.CurrentTitle = title;
            }
        }

        public static void SetAdaFocusOnTitle(this Activity activity)
        {
            (activity as ITitleBar)?.SetAdaFocusOnTitle();
        }

        /// <summary>
        /// Sends exceptions nothing caught (on any thread, or in a task nobody awaited) to the
        /// app's logger. Safe to call on every activity creation: the handlers are added once.
        /// </summary>
        public static void AddEventListeners(this Activity activity)
        {
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogError(e.ExceptionObject as Exception);
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogError(e.Exception);
        }

        private static void LogError(Exception exception)
        {
            // Before the MvvmCross setup there is no container and so no logger.
            if (exception != null && Mvx.IoCProvider != null)
            {
                Mvx.IoCProvider.Resolve<ILogger>().Error(exception);
            }
        }
    }
}

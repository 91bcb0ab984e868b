using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V4.App;
using AppCore.ViewModels;
using AppCoreUI.Droid.Views;
using MellaniaApi;
using Microsoft.AspNetCore.Builder;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Core;
using WhiteLabelApp;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// The app as the host starts it: the ordering API's replacement (one for the test run), then
    /// OloApp, its OnCreate and the launcher activity, up to the home screen. Tests then drive the
    /// view models on screen through their commands.
    /// </summary>
    public sealed class RunningApp
    {
        private static readonly Lazy<WebApplication> Api = new Lazy<WebApplication>(() => Server.Start());

        public static string ApiUrl => Api.Value.Urls.First();

        public HomeViewModel Home { get; private set; }

        /// <summary>Starts the app; a new start forgets what the app stored unless keepData is set.</summary>
        public static RunningApp Start(string deviceLocation = null, bool keepData = false)
        {
            Environment.SetEnvironmentVariable("MELLANIA_API_URL", ApiUrl);
            Environment.SetEnvironmentVariable("MELLANIA_DEVICE_LOCATION", deviceLocation);
            foreach (var activity in ActivityStack.Activities.Reverse())
                activity.Finish();
            MvxAndroidSetupSingleton.Reset();

            var app = new OloApp(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            if (!keepData && Directory.Exists(app.FilesDir.AbsolutePath))
                Directory.Delete(app.FilesDir.AbsolutePath, true);
            app.OnCreate();
            app.StartActivity(new Intent(app, typeof(SplashScreenView)));

            var running = new RunningApp();
            running.Home = running.Shows<HomeViewModel>(home => home.MenuItems?.Any() == true);
            return running;
        }

        /// <summary>The fragments on screen, innermost and latest last.</summary>
        public static IEnumerable<MvxFragment> Fragments()
        {
            var activity = ActivityStack.Top as FragmentActivity;
            return activity == null ? Enumerable.Empty<MvxFragment>() : Walk(activity.SupportFragmentManager);
        }

        private static IEnumerable<MvxFragment> Walk(FragmentManager manager) =>
            manager.Fragments.Where(fragment => fragment.IsAdded && fragment.View != null)
                .SelectMany(fragment => (fragment is MvxFragment mvx ? new[] { mvx } : new MvxFragment[0]).Concat(Walk(fragment.ChildFragmentManager)));

        /// <summary>Waits until a view of the view model is on screen (and meets the condition), and returns it.</summary>
        public T Shows<T>(Func<T, bool> ready = null, int seconds = 20) where T : class
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                Looper.MainLooper.RunQueued();
                var viewModel = Fragments().Select(fragment => fragment.ViewModel).OfType<T>().LastOrDefault();
                if (viewModel != null && (ready == null || ready(viewModel)))
                    return viewModel;
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds),
                    $"{typeof(T).Name} did not come up; on screen: {string.Join(", ", Fragments().Select(f => f.GetType().Name))}");
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits until the condition holds.</summary>
        public static void Until(Func<bool> condition, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "The condition did not come true.");
                Looper.MainLooper.RunQueued();
                Thread.Sleep(50);
            }
        }

        /// <summary>Runs a command as a tap does, and waits for an async command to finish.</summary>
        public static void Tap(ICommand command, object parameter = null)
        {
            Assert.True(Begin(command, parameter).Wait(TimeSpan.FromSeconds(30)), "The command did not finish.");
            Looper.MainLooper.RunQueued();
        }

        /// <summary>Starts a command as a tap does; the task ends when an async command does.</summary>
        public static Task Begin(ICommand command, object parameter = null)
        {
            // Executed as a tap does, not by reflection, whose call stubs are frames without a
            // declaring type on the stack that the app's request metrics walk.
            if (command is MvvmCross.Commands.MvxAsyncCommandBase asyncCommand)
                return Task.Run(async () =>
                {
                    command.Execute(parameter);
                    while (asyncCommand.IsRunning)
                        await Task.Delay(10);
                });
            command.Execute(parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits for a dialog and answers it as a person does: types the text or checks the item,
        /// then taps the button. Returns the dialog, whose title and message tell what it asked.
        /// </summary>
        public static AlertDialog Answer(DialogButtonType button = DialogButtonType.Positive, string text = null, int? item = null)
        {
            Until(() => AlertDialog.Latest?.IsShowing == true);
            var dialog = AlertDialog.Latest;
            if (text != null)
                ((Android.Widget.EditText) dialog.View).Text = text;
            if (item != null)
                dialog.CheckItem(item.Value);
            dialog.GetButton((int) button).PerformClick();
            Looper.MainLooper.RunQueued();
            return dialog;
        }
    }
}

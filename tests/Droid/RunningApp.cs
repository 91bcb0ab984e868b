using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V4.App;
using AppCore.ViewModels;
using AppCoreUI.Droid.Views;
using MellaniaApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Core;
using WhiteLabelApp;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// The app as the host starts it: the ordering API's replacement (one for the test run), then
    /// OloApp, its OnCreate and the launcher activity, up to the home screen. Tests then drive the
    /// app as a person does: they tap and type into the views on screen and read what they show.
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
            running.Home = running.Shows<HomeViewModel>(home => Texts(ViewOf(home)).Any());
            return running;
        }

        /// <summary>The fragments on screen, innermost and latest last, as a person sees them: between the app's UI operations.</summary>
        public static IEnumerable<MvxFragment> Fragments()
        {
            var activity = ActivityStack.Top as FragmentActivity;
            if (activity == null)
                return Enumerable.Empty<MvxFragment>();
            List<MvxFragment> shown = null;
            activity.RunOnUiThread(() => shown = Walk(activity.SupportFragmentManager).ToList());
            return shown;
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
        public static void Until(Func<bool> condition, int seconds = 20, string failure = "The condition did not come true.")
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), failure);
                Looper.MainLooper.RunQueued();
                Thread.Sleep(50);
            }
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
            Click(dialog.GetButton((int) button));
            return dialog;
        }

        /// <summary>Waits for the app to hand another app (the dialer, the browser) an intent after the first seen ones, and returns its data.</summary>
        public static string ExternalIntent(int seen)
        {
            Until(() => ActivityStack.ExternalIntents.Count > seen, failure: "No intent went to another app.");
            return ActivityStack.ExternalIntents[seen].Data.ToString();
        }

        /// <summary>The API replacement's state: seed data a test changes, what the server recorded.</summary>
        public static Store ApiStore => Api.Value.Services.GetRequiredService<Store>();

        /// <summary>The views of a type in a view and its children, in layout order.</summary>
        public static List<TView> ViewsIn<TView>(Android.Views.View root) where TView : Android.Views.View
        {
            IEnumerable<Android.Views.View> Walk(Android.Views.View view) => new[] { view }.Concat(view is Android.Views.ViewGroup group
                ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Walk(group.GetChildAt(i))) : Enumerable.Empty<Android.Views.View>());
            return Walk(root).OfType<TView>().ToList();
        }

        /// <summary>The view of the view model on screen (its latest, a toolbar's where it has one).</summary>
        public static Android.Views.View ViewOf(object viewModel) =>
            Fragments().Last(fragment => fragment.ViewModel == viewModel).View;

        /// <summary>The views of a type on every screen of the view model (its view, its toolbar), in layout order.</summary>
        public static List<TView> ViewsOn<TView>(object viewModel) where TView : Android.Views.View =>
            Fragments().Where(fragment => fragment.ViewModel == viewModel).SelectMany(fragment => ViewsIn<TView>(fragment.View)).ToList();

        /// <summary>Whether the view and every view around it are visible.</summary>
        public static bool IsShown(Android.Views.View view)
        {
            for (var shown = view; shown != null; shown = shown.Parent as Android.Views.View)
                if (shown.Visibility != Android.Views.ViewStates.Visible)
                    return false;
            return true;
        }

        /// <summary>
        /// Taps a view as a person does: it must be shown, and the tap reaches the
        /// nearest clickable view around it (a button, a recycler's row) or the row of a list that
        /// holds it, once that is enabled; then the work the tap queued runs. An async command the tap starts goes on:
        /// wait for what it shows.
        /// </summary>
        public static void Click(Android.Views.View view)
        {
            Assert.True(IsShown(view), $"The {view.GetType().Name} is not shown.");
            // A loading indicator over the screen takes the taps until it goes; a dialog over it takes its own.
            Until(() => AlertDialog.Latest?.IsShowing == true || !Loading, failure: "The loading indicator stays.");
            for (; view != null; view = view.Parent as Android.Views.View)
            {
                if (view.Clickable)
                {
                    // As a person waits for a button that its running command keeps disabled.
                    var clickable = view;
                    Until(() => clickable.Enabled, failure: $"The {view.GetType().Name} stays disabled.");
                    // A check box or switch toggles itself, with or without a click listener.
                    Assert.True(view.PerformClick() || view is Android.Widget.CompoundButton, $"The {view.GetType().Name} takes no tap.");
                    break;
                }
                if (view.Parent is Android.Widget.AdapterView list)
                {
                    var row = Enumerable.Range(0, list.ChildCount).First(i => list.GetChildAt(i) == view);
                    Assert.True(list.PerformItemClick(view, row, row), "The list takes no tap.");
                    break;
                }
            }
            Assert.True(view != null, "Nothing there takes a tap.");
            Looper.MainLooper.RunQueued();
        }

        /// <summary>Taps the view until a dialog is up, as a person taps again when the tap came while the screen's last command was ending.</summary>
        public static void ClickForDialog(Func<Android.Views.View> view) =>
            Until(() => { Click(view()); return AlertDialog.Latest?.IsShowing == true; }, failure: "No dialog came up.");

        /// <summary>Whether the app's loading indicator is up.</summary>
        public static bool Loading => ((FragmentActivity) ActivityStack.Top).SupportFragmentManager.Fragments.OfType<AppCoreUI.Droid.Dialogs.LoadingIndicatorFragment>().Any(f => f.IsAdded);

        /// <summary>Presses Back as a person does: the key reaches the activity on the main thread, which then runs the work it queued.</summary>
        public static void Back()
        {
            var activity = ActivityStack.Top;
            activity.RunOnUiThread(activity.OnBackPressed);
        }

        /// <summary>Taps the shown text (a button's, a row's) on the view model's screen.</summary>
        public static void Click(object viewModel, string text) => Click(Labelled(viewModel, text));

        /// <summary>Taps the item with the id in the menu of the latest shown toolbar that has it (the basket, a popup's close).</summary>
        public static void ClickMenuItem(int itemId)
        {
            var toolbar = ViewsIn<Android.Support.V7.Widget.Toolbar>(ActivityStack.Top.FindViewById(AppCoreUI.DroidResources.Resource.Id.AppRoot))
                .LastOrDefault(shown => IsShown(shown) && shown.Menu.FindItem(itemId)?.IsVisible == true);
            Assert.True(toolbar != null, "No toolbar shows such an item.");
            toolbar.Menu.PerformIdentifierAction(itemId, Android.Views.MenuPerformFlags.None);
            Looper.MainLooper.RunQueued();
        }

        /// <summary>The one shown text view on the view model's screen that reads the text.</summary>
        public static Android.Widget.TextView Labelled(object viewModel, string text)
        {
            Android.Widget.TextView found = null;
            Until(() => (found = ViewsOn<Android.Widget.TextView>(viewModel).SingleOrDefault(view => view.Text == text && IsShown(view))) != null,
                failure: $"No one text \"{text}\" is shown.");
            return found;
        }

        /// <summary>Types the text into the field with the id on the view model's screen, once it is shown.</summary>
        public static void Type(object viewModel, int fieldId, string text) =>
            Type(viewModel, field => field.Id == fieldId, $"No field {fieldId} is shown.", text);

        /// <summary>Types the text into the field with the hint on the view model's screen, once it is shown.</summary>
        public static void Type(object viewModel, string hint, string text) =>
            Type(viewModel, field => field.Hint == hint, $"No field \"{hint}\" is shown.", text);

        private static void Type(object viewModel, Func<Android.Widget.EditText, bool> which, string failure, string text)
        {
            Android.Widget.EditText field = null;
            Until(() => (field = ViewsOn<Android.Widget.EditText>(viewModel).SingleOrDefault(view => which(view) && IsShown(view))) != null, failure: failure);
            field.Text = text;
            Looper.MainLooper.RunQueued();
        }

        /// <summary>The shown texts in a view and its children, in layout order.</summary>
        public static List<string> Texts(Android.Views.View view) =>
            ViewsIn<Android.Widget.TextView>(view).Where(IsShown).Select(text => text.Text).ToList();

        /// <summary>Long-presses a shown view (a list's row, say) as a person does; then the work it queued runs.</summary>
        public static void LongClick(Android.Views.View view)
        {
            Assert.True(IsShown(view), $"The {view.GetType().Name} is not shown.");
            Assert.True(view.PerformLongClick(), $"The {view.GetType().Name} takes no long press.");
            Looper.MainLooper.RunQueued();
        }

        /// <summary>Drags the seek bar's thumb from where it is to the position, as a finger does, and lets go.</summary>
        public static void Drag(Android.Widget.SeekBar seekBar, int position)
        {
            Assert.True(IsShown(seekBar) && seekBar.Enabled, "The seek bar is not shown or is disabled.");
            foreach (var (action, x) in new[] { (Android.Views.MotionEventActions.Down, seekBar.Progress), (Android.Views.MotionEventActions.Move, position), (Android.Views.MotionEventActions.Up, position) })
                seekBar.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(0, 0, action, x, 0, Android.Views.MetaKeyStates.None));
            Looper.MainLooper.RunQueued();
        }
    }
}
